using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;
using VALRABEX.Common.Model;

namespace VALRABEX.Common.Sync
{
    /// <summary>
    /// The conversion rules of every module and direction, read once from the rules file
    /// (ConversionRules.xml beside the program). Its &lt;import&gt; elements name static classes the
    /// rules call, its &lt;script&gt; elements hold shared JScript functions, and each &lt;rules&gt;
    /// element (module, direction such as "Outlook2Sugar", optional moduleTo and action) holds
    /// one &lt;field name="target field" [requiresId="true"]&gt; per target field whose text is a
    /// JScript expression over src (the source DataItem) and dst (the target DataItem).
    /// </summary>
    public class ConversionInfo
    {
        public const string RulesFile = "ConversionRules.xml";
        static ConversionInfo instance;

        Dictionary<string, ConversionRules> rules = new Dictionary<string, ConversionRules>();
        internal Engine Engine { get; private set; }

        public static ConversionInfo Init(ToolContext tc)
        {
            if (instance == null)
                using (Stream s = ResMgr.OpenResourceStream(tc, RulesFile))
                    instance = new ConversionInfo(s);
            return instance;
        }

        ConversionInfo(Stream s)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(s);
            XmlElement root = doc.DocumentElement;
            ConversionRules.VerboseRules = root.GetAttribute("verbose") == "true";
            Engine = new Engine(o => o.AllowClr(typeof(Hashtable).Assembly));
            foreach (XmlElement imp in root.SelectNodes("import"))
            {
                Type t = FindType(imp.GetAttribute("type"));
                if (t == null)
                    throw new ConversionException("Conversion rules: cannot find type " + imp.GetAttribute("type"));
                Engine.SetValue(imp.GetAttribute("name"), TypeReference.CreateTypeReference(Engine, t));
            }
            foreach (XmlElement script in root.SelectNodes("script"))
                Engine.Execute(script.InnerText);
            foreach (XmlElement re in root.SelectNodes("rules"))
            {
                string module = re.GetAttribute("module");
                string moduleTo = re.HasAttribute("moduleTo") ? re.GetAttribute("moduleTo") : module;
                string action = re.HasAttribute("action") ? re.GetAttribute("action") : "2";
                ConversionRules cr = new ConversionRules(module + "/" + re.GetAttribute("direction"));
                foreach (XmlElement fe in re.SelectNodes("field"))
                    cr.forFields.Add(new DestinationField(fe.GetAttribute("name"), fe.GetAttribute("requiresId") == "true",
                        new ConversionRule(this, fe.InnerText)));
                rules[Key(module, moduleTo, re.GetAttribute("direction"), action)] = cr;
            }
        }

        /// <summary>The type of that assembly-qualified name, also among the assemblies already loaded.</summary>
        static Type FindType(string name)
        {
            Type t = Type.GetType(name);
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                if (t == null)
                    t = a.GetType(name.Split(',')[0].Trim());
            return t;
        }

        static string Key(string moduleFor, string moduleTo, string repName, string action)
        {
            return moduleFor + "|" + moduleTo + "|" + repName + "|" + action;
        }

        /// <summary>Rules for the module in the direction (e.g. "Outlook2Sugar"), or null.</summary>
        public ConversionRules this[string module, string repName]
        {
            get { return this[module, module, repName, "2"]; }
        }

        public ConversionRules this[string moduleFor, string moduleTo, string repName, string action]
        {
            get
            {
                ConversionRules cr;
                return rules.TryGetValue(Key(moduleFor, moduleTo, repName, action), out cr) ? cr : null;
            }
        }
    }

    /// <summary>
    /// The rules of one module and direction: one DestinationField per target field.
    /// </summary>
    public class ConversionRules
    {
        /// <summary>Logs every rule result and the rules' own log lines (the rules file's verbose attribute).</summary>
        public static bool VerboseRules;

        public string Name { get; private set; }
        public List<DestinationField> forFields = new List<DestinationField>();

        public ConversionRules(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// A target field and its rule; a field that requiresId is applied after the target item was
    /// saved and has its id (the rule then works through what it calls).
    /// </summary>
    public class DestinationField
    {
        public string name;
        public bool requiresId;
        public ConversionRule rule;

        public DestinationField(string name, bool requiresId, ConversionRule rule)
        {
            this.name = name;
            this.requiresId = requiresId;
            this.rule = rule;
        }
    }

    /// <summary>
    /// One JScript expression, compiled once into a function of src and dst.
    /// </summary>
    public class ConversionRule
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ConversionRule));

        ConversionInfo info;
        public string Expression { get; private set; }
        JsValue function;

        public ConversionRule(ConversionInfo info, string expression)
        {
            this.info = info;
            Expression = expression.Trim();
        }

        /// <summary>
        /// Evaluates the expression and stores its value in the target field; an undefined value
        /// leaves the field alone, a date is stored as local time. A failing rule is logged and
        /// leaves the field alone.
        /// </summary>
        public void Apply(DestinationField df, DataItem toItem, DataItem fromItem)
        {
            try
            {
                if (function == null)
                    function = info.Engine.Evaluate("(function(src, dst) { return (" + Expression + "\n); })");
                JsValue v = info.Engine.Invoke(function, new object[] { fromItem, toItem });
                if (ConversionRules.VerboseRules)
                    log.Debug("Rule " + df.name + " = " + v);
                if (v.IsUndefined())
                    return;
                object o = v.ToObject();
                toItem[df.name] = o is DateTime ? ((DateTime)o).ToLocalTime() : o;
            }
            catch (Exception ex)
            {
                log.Error("Conversion rule of field " + df.name + " failed: " + Expression, ex);
            }
        }
    }
}
