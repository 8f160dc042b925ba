/*
 * Records the Fody and Costura versions that processed this assembly.
 */
using System.Runtime.CompilerServices;

[CompilerGenerated]
class ProcessedByFody
{
	internal const string FodyVersion = "3.3.5.0";
	internal const string Costura = "3.3.0.0";
}
