/*
 * Reflection and address helpers used by the factories: finding a loaded assembly and a type in
 * it, reading a property by name, and formatting the service address.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Extensions
{
	internal static class Utilities
	{
		public static Assembly FindAssembly(string name)
		{
			// Compares the manifest module's file name exactly; the first match wins, and the
			// method returns null when nothing matches.
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				if (assembly.ManifestModule.Name == name)
					return assembly;
			return null;
		}

		public static Type FindType(this Assembly assembly, string typeName)
		{
			foreach (var type in assembly.GetTypes())
				if (type.FullName == typeName)
					return type;

			return null;
		}

		public static T ReflectionReadProperty<T>(this object o, string propertyName)
		{
			// NonPublic lets private and internal properties be read too. A missing property
			// throws KeyNotFoundException, and a value of another type fails the cast.
			var bindingFlags = BindingFlags.Instance |
			                   BindingFlags.NonPublic |
			                   BindingFlags.Public |
			                   BindingFlags.GetProperty;

			var type = o.GetType();
			var property = type.GetProperty(propertyName, bindingFlags);
			if (property != null)
				return (T) property.GetValue(o, null);
			throw new KeyNotFoundException();
		}

		public static string MakeEndpointAddress(string address, int portNumber, ProductInfo productInfo, System.ServiceModel.Channels.Binding binding, string serviceName)
		{
			var productName = productInfo.DisplayName.Replace(" ", "");
			var endpointAddress = $"{binding.Scheme}://{address}:{portNumber}/ObvilixService/Core/Loadin/{productName}/{serviceName}";

			return endpointAddress;
		}
	}
}
