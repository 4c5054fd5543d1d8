using System;

namespace QAITBase
{
	/// <summary>
	/// Thrown by Launching when the adapter's file is gone or the adapter cannot launch, so QAIT setup has to run again.
	/// </summary>
	public class NeedQAITSetup : Exception
	{
		/// <summary>
		/// Creates the exception for the adapter class in the assembly.
		/// </summary>
		/// <param name="assemblypath">The assembly of the adapter.</param>
		/// <param name="classname">The class name of the adapter.</param>
		public NeedQAITSetup(string assemblypath, string classname)
			: base(string.Format("QAIT setup is needed for adapter {0} in {1}.", classname, assemblypath))
		{
		}
	}
}
