// Stand-in for the Obfuscar package's attribute, which is not served here: it marks members for the obfuscator and does nothing else.
namespace Obfuscar {
	public sealed class ObfuscateAttribute : System.Attribute {
	}
}
