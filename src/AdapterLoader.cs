using System;
using System.Reflection;

namespace QAITBase
{
	/// <summary>
	/// AdapterLoader is created inside an adapter's own AppDomain and loads the adapter there.
	/// </summary>
	public class AdapterLoader : MarshalByRefObject
	{
		/// <summary>
		/// Loads the class from the assembly into this AppDomain.
		/// </summary>
		/// <param name="path">The assembly that the class is found in.</param>
		/// <param name="classname">The class name of the adapter.</param>
		/// <returns>A proxy to the adapter, or null when the class is no IQAITAdapter.</returns>
		public AdapterProxy GetProxy(string path, string classname)
		{
			IQAITAdapter adapter = Assembly.LoadFrom(path).CreateInstance(classname) as IQAITAdapter;

			if (adapter == null)
			{
				return null;
			}
			return new AdapterProxy(adapter);
		}
	}

	/// <summary>
	/// AdapterProxy hands each call to the adapter in its AppDomain.
	/// </summary>
	public class AdapterProxy : MarshalByRefObject, IQAITAdapter
	{
		private IQAITAdapter FAdapter;

		/// <summary>
		/// Creates the proxy for the adapter.
		/// </summary>
		/// <param name="adapter">The adapter in this AppDomain.</param>
		public AdapterProxy(IQAITAdapter adapter)
		{
			FAdapter = adapter;
		}

		/// <summary>
		/// Launches through the adapter.
		/// </summary>
		public ExecuteResult Execute(LaunchParams param)
		{
			return FAdapter.Execute(param);
		}

		/// <summary>
		/// Returns the adapter's GUID.
		/// </summary>
		public Guid GetAdaptorGUID()
		{
			return FAdapter.GetAdaptorGUID();
		}

		/// <summary>
		/// Returns the adapter's description XML.
		/// </summary>
		public string Describe()
		{
			return FAdapter.Describe();
		}
	}
}
