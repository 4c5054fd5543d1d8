using System;

namespace QAITBase
{
	/// <summary>
	/// What an adapter answers to Execute.
	/// </summary>
	public enum ExecuteResult
	{
		/// <summary>
		/// The launch went ahead.
		/// </summary>
		Executed,

		/// <summary>
		/// The adapter cannot launch this (usually the version is wrong), so QAIT setup is needed.
		/// </summary>
		NotSupported
	}

	/// <summary>
	/// The interface that every launch adapter implements.
	/// </summary>
	public interface IQAITAdapter
	{
		/// <summary>
		/// Launches with the parameters.
		/// </summary>
		ExecuteResult Execute(LaunchParams param);

		/// <summary>
		/// Returns the GUID the adapter is registered under.
		/// </summary>
		Guid GetAdaptorGUID();

		/// <summary>
		/// Returns the description XML of the platforms, programs and features the adapter offers.
		/// </summary>
		string Describe();
	}

	/// <summary>
	/// Implemented by adapters whose programs are shown on the licensing screens.
	/// </summary>
	public interface IQAITLicense
	{
	}

	/// <summary>
	/// Implemented by adapters whose programs are shown on the licensing screens.
	/// </summary>
	public interface IQAITLicense2
	{
	}
}
