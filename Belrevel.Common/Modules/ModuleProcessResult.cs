/*
 * Outcome of a push; NotProcessed until a matching handler returns otherwise.
 */
namespace Belrevel.Common.Modules {
	public enum ModuleProcessResult {
		NotProcessed,
		Processed
	}
}
