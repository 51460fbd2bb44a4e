// Stand-in for Microsoft Office's shared library interop (Microsoft.Office.Core: command bars,
// ribbon UI, document properties) and the add-in interface Extensibility.IDTExtensibility2,
// for running the add-in under Mono without Office. IRibbonControl and IRibbonExtensibility
// are not here: they live in 004_Connector.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlCustom = 0, msoControlButton = 1, msoControlEdit = 2, msoControlPopup = 10 }
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3 }
    public enum MsoDocProperties { msoPropertyTypeNumber = 1, msoPropertyTypeBoolean = 2, msoPropertyTypeDate = 3, msoPropertyTypeString = 4, msoPropertyTypeFloat = 5 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>The ribbon the host hands to the onLoad callback.</summary>
    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    /// <summary>The bars of one window; a new window has the "Standard" and "Menu Bar" bars.</summary>
    public class CommandBars : IEnumerable
    {
        readonly List<CommandBar> bars = new List<CommandBar>();
        public CommandBars() { Add("Menu Bar"); Add("Standard"); }
        public int Count => bars.Count;
        public CommandBar this[object Index]
        {
            get
            {
                if (Index is int i) return bars[i - 1];
                return bars.Find(b => b.Name == (string)Index) ?? throw new ArgumentException("No command bar named " + Index);
            }
        }
        public CommandBar Add(object Name = null, object Position = null, object MenuBar = null, object Temporary = null)
        {
            CommandBar bar = new CommandBar { Name = Name as string ?? "Custom " + (bars.Count + 1), Parent = this };
            bars.Add(bar);
            return bar;
        }
        internal void Remove(CommandBar bar) { bars.Remove(bar); }
        public IEnumerator GetEnumerator() => bars.GetEnumerator();
    }

    public class CommandBar
    {
        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public CommandBarControls Controls { get; } = new CommandBarControls();
        internal CommandBars Parent;
        public void Delete() { Parent.Remove(this); }
    }

    public class CommandBarControls : IEnumerable
    {
        readonly List<CommandBarControl> controls = new List<CommandBarControl>();
        public int Count => controls.Count;
        public CommandBarControl this[object Index]
        {
            get
            {
                if (Index is int i) return controls[i - 1];
                return controls.Find(c => c.Caption == (string)Index) ?? throw new ArgumentException("No control " + Index);
            }
        }
        /// <summary>Before is the 1-based position of the new control; missing puts it last.</summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            CommandBarControl c = Type is MsoControlType t && t != MsoControlType.msoControlButton ? new CommandBarControl() : new CommandBarButton();
            c.Parameter = Parameter as string ?? "";
            c.Owner = this;
            if (Before is int b && b >= 1 && b <= controls.Count) controls.Insert(b - 1, c); else controls.Add(c);
            return c;
        }
        internal void Remove(CommandBarControl c) { controls.Remove(c); }
        public IEnumerator GetEnumerator() => controls.GetEnumerator();
    }

    public class CommandBarControl
    {
        public string Caption { get; set; } = "";
        public string Tag { get; set; } = "";
        public string Parameter { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        internal CommandBarControls Owner;
        public void Delete(object Temporary = null) { Owner?.Remove(this); Owner = null; }
    }

    public class CommandBarButton : CommandBarControl
    {
        public MsoButtonStyle Style { get; set; }
        public int FaceId { get; set; }
        /// <summary>The button's picture, as the add-in hands it over.</summary>
        public object Picture { get; set; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;
        /// <summary>Clicks the button, as the user does: raises Click.</summary>
        public void Execute()
        {
            bool cancel = false;
            Click?.Invoke(this, ref cancel);
        }
    }

    /// <summary>
    /// Custom document properties, reached by the add-in through late binding: Item(name) gets a
    /// property or, when set, changes the value of an existing one; Add creates one.
    /// </summary>
    public class DocumentProperties : IEnumerable
    {
        readonly List<DocumentProperty> props = new List<DocumentProperty>();
        public int Count => props.Count;
        public object this[object Index]
        {
            get { return Find(Index); }
            set { Find(Index).Value = value; }
        }
        DocumentProperty Find(object index)
        {
            if (index is int i) return props[i - 1];
            return props.Find(p => string.Equals(p.Name, (string)index, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("No property named " + index);
        }
        public DocumentProperty Add(string Name, bool LinkToContent, object Type, object Value)
        {
            if (props.Exists(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("Property " + Name + " exists already");
            DocumentProperty p = new DocumentProperty { Name = Name, Type = (MsoDocProperties)Convert.ToInt32(Type), Value = Value };
            props.Add(p);
            return p;
        }
        public IEnumerator GetEnumerator() => props.GetEnumerator();
    }

    public class DocumentProperty
    {
        public string Name { get; set; }
        public MsoDocProperties Type { get; set; }
        public object Value { get; set; }
    }
}

namespace Extensibility
{
    public enum ext_ConnectMode { ext_cm_AfterStartup = 0, ext_cm_Startup = 1, ext_cm_External = 2, ext_cm_CommandLine = 3 }
    public enum ext_DisconnectMode { ext_dm_HostShutdown = 0, ext_dm_UserClosed = 1 }

    /// <summary>What an Office host calls on a COM add-in while loading and unloading it.</summary>
    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}
