/*
 * Reads the add-in's tab definitions from the CreateTabs.xml resource under vardefs with
 * XmlSerializer, and can write them back to that relative path. Load returns a CreateNewTabs whose
 * tabs array holds one CreateNewTabInfo per Tab element, each with its optional Assign entries.
 * GetTabInfoByModuleName then picks one tab by module.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

using VALRABEX.Common;

using static VALRABEX.AddIn.AddInUtils;
using log4net;
using System.Reflection;
using VALRABEX.Common.Model;

namespace VALRABEX.AddIn
{
	/// <summary>
	/// Class to deserialize CreateTabs.xml
	/// </summary>
	[XmlRoot("CreateTabs")]
	public class CreateNewTabs
	{
		/// <summary>
		/// Filled from the Tab children of the Tabs element; GetTabInfoByModuleName expects it to
		/// be non-null.
		/// </summary>
		[XmlArray("Tabs")]
		[XmlArrayItem("Tab")]
		public CreateNewTabInfo[] tabs;
		#region Load and Save methods
		static ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		static string createTabsPath="vardefs\\CreateTabs.xml";
		/// <summary>
		/// Deserializes  vardefs\\CreateTabs.xml into new CreateNewTab object
		/// </summary>
		/// <returns>CreateNewTabs object</returns>
		public static CreateNewTabs Load()
		{
			CreateNewTabs p = null;
			try
			{
				// Read through ResMgr with the add-in's ToolContext, while Save writes with
				// File.Create to the same relative path.
				using (Stream stream = VALRABEX.Common.ResMgr.OpenResourceStream(AddInImpl.ToolContext,createTabsPath))
				{
					XmlSerializer ss = new XmlSerializer(typeof(CreateNewTabs));
					p=(CreateNewTabs)ss.Deserialize(stream);
				}
			}
			catch(Exception e)
			{
				// Failures are only logged, so callers get null and must check for it.
				log.Error("Could not load 'CreateNewTab' info", e);
			}
			return p;
		}

		public void Save()
		{
			try
			{
				XmlSerializer ss = new XmlSerializer(typeof(CreateNewTabs));
				Stream os = File.Create(createTabsPath);
				ss.Serialize(os,this);
				os.Close();

			}
			catch(Exception e)
			{
				log.Debug("Could not save 'CreateNewTab' info");
				// Unlike Load, the exception is rethrown after logging.
				throw;
			}
		}
		#endregion
		public CreateNewTabInfo GetTabInfoByModuleName(string name)
		{
			// Returns the first tab whose module equals name exactly (ordinal, case-sensitive), or
			// null when none matches.
			foreach(CreateNewTabInfo tib in tabs)
			{
				if(tib.module==name)
					return tib;
			}
			return null;
		}
	}	

	[XmlRoot("Assign")]
	public class CreateNewTabDependency
	{
		static ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		[XmlAttribute]
		public string module;
		[XmlAttribute]
		public string moduleField;
		[XmlAttribute]
		public string thisField;
	}
	
	[XmlRoot("Tab")]
	public class CreateNewTabInfo
	{
		static ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Runtime-only slot for callers; XmlIgnore keeps it out of the file.
		/// </summary>
		[XmlIgnore]
		public object tag=null;
		[XmlAttribute]
		public string module;
		[XmlAttribute]
		public string tabName;
		[XmlAttribute]
		public int tabOrder;
		[XmlAttribute]
		public int imageIndex;

		[XmlArray("AutoAssignments")]
		[XmlArrayItem("Assign")]
		public CreateNewTabDependency[] depends=null;
		/// <summary>
		/// Stays 120 when the Tab element has no height attribute.
		/// </summary>
		[XmlAttribute]
		public int height=120;
	}
}
