namespace Jalnetia.Core
{
	/// <summary>
	/// Checks itself and reports what is wrong.
	/// </summary>
	public interface IValidate
	{
		/// <summary>
		/// Runs the checks selected by validateFlags.
		/// </summary>
		ValidationResult Validate(ValidateTypes validateFlags);
	}
}
