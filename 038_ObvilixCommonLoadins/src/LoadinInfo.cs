/*
 * Describes one loadin: product id, display name, console version range and version, plus the DLL
 * paths and the types found in them. LoadinInfoManager sets the DLL paths, then
 * ExtractLoadinInfoFromDll and ExtractActionInfoFromDll load the assemblies and pick the types,
 * and only after that can CreateLoadinObject and CreateActionHandlerObject create instances.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Loadins
{
	// The server's loadins travel in CoreStatus.Loadins as this type.
	[System.Runtime.Serialization.DataContract(Namespace = "Obvilix.Services.Data", Name = "LoadinInfo")]
	public class LoadinInfo : LoadinDescription
	{
		// if the loadin also implements IActionHandler, then LoadinType may = ActionHandlerType
		private Type LoadinType {get; set;}
		private Type ActionHandlerType {get; set;}
		internal string LoadinDllPath {get; set;}
		internal string ActionHandlerDllPath { get; set; }
		internal bool LoadinAlsoImplementsIActionHandler { get; set; }

		/// <summary>
		/// True only for the fixed core loadin product id.
		/// </summary>
		public override bool IsCoreLoadin
		{
			get
			{
				return ProductId == ObvilixCoreConstants.CoreLoadinProductId;
			}
		}

		public LoadinInfo()
		{
		}

		internal void SetVersion(Version version)
		{
			Version = new VersionNumber(version);
		}

		internal void SetProductId(ProductId product)
		{
			ProductId = product;
		}

		/// <summary>
		/// Copies the descriptive metadata only; DLL paths and types stay unset.
		/// </summary>
		public LoadinInfo(LoadinDescription src)
		{
			ProductId = src.ProductId;
			DisplayName = src.DisplayName;
			MaximumConsoleVersion = src.MaximumConsoleVersion;
			MinimumConsoleVersion = src.MinimumConsoleVersion;
			Version = src.Version;
		}

		/// <summary>
		/// Attempts to create a Loadin Reference Object. 
		/// </summary>
        internal Loadin CreateLoadinObject(CultureInfo localeForLoadins, bool bAllowLoadinUi)
		{
			object l = null;

			// Needs LoadinType from ExtractLoadinInfoFromDll and a constructor taking a
			// CultureInfo and a bool.
			l = Activator.CreateInstance(LoadinType, new object[] { localeForLoadins, bAllowLoadinUi });

			Loadin loadinImpl = (Loadin)l;

			// Metadata is overwritten from the created instance, while Version keeps the assembly
			// version.
			ProductId = loadinImpl.ProductInfo.ProductId;
			DisplayName = loadinImpl.ProductInfo.DisplayName;
			MaximumConsoleVersion = loadinImpl.ProductInfo.MaximumConsoleVersion;
			MinimumConsoleVersion = loadinImpl.ProductInfo.MinimumConsoleVersion;

			return loadinImpl;
		}

		internal IActionHandler CreateActionHandlerObject()
		{
			// Needs ActionHandlerType and a public parameterless constructor.
			object a = Activator.CreateInstance(ActionHandlerType);
			return (IActionHandler) a;
		}

		internal void ExtractLoadinInfoFromDll()
		{
			Assembly assembly = Assembly.LoadFrom(LoadinDllPath);
			Type[] types = assembly.GetExportedTypes();

			foreach (Type t in types)
			{
				if (t.IsSubclassOf(typeof(Loadin)))
				{
					// Every matching exported type overwrites the last, so the last one wins; with
					// none, LoadinType stays null.
					LoadinType = t;
					// don't return yet.. still need to get Version info from Assembly
				}
			}
			Version dllVersion = assembly.GetName().Version;
			Version = new VersionNumber(dllVersion);
		}

		internal void ExtractActionInfoFromDll()
		{
			Assembly assembly = Assembly.LoadFrom(ActionHandlerDllPath);
			Type[] types = assembly.GetExportedTypes();

			foreach (Type t in types)
			{
                // Interfaces are matched by simple name; the last matching exported type wins.
                Type typeOfInterface = t.GetInterface(typeof(IActionHandler).Name);
                if (typeOfInterface != null)
				{
					ActionHandlerType = t;
					if (t.IsSubclassOf(typeof(Loadin)))
						LoadinAlsoImplementsIActionHandler = true;
				}
			}
		}
	}
}
