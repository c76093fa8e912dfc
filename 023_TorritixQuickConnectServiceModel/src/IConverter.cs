using System.Collections.Generic;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Converts a single input object into an output object.
	/// </summary>
	public interface IConverter<out TOut, in TIn>
	{
		/// <summary>
		/// Converts the given input object.
		/// </summary>
		TOut Convert(TIn inputObject);
	}

	/// <summary>
	/// Converts single input objects as well as lists of input objects.
	/// </summary>
	public interface IConverterEx<TOut, TIn> : IConverter<TOut, TIn>
	{
		/// <summary>
		/// Converts every object of the given input list.
		/// </summary>
		IList<TOut> Convert(IList<TIn> inputList);
	}
}
