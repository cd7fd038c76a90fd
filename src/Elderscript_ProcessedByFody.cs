class Elderscript_ProcessedByFody    // As a check that its been woven
{
	/// <summary>
	/// Records the Fody and Costura versions this assembly was processed with.
	/// </summary>
	internal const string FodyVersion = "6.5.2.0";
	internal const string Costura = "5.6.0";
}
