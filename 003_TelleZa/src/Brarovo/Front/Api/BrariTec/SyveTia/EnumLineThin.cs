/*
 * Line weights are numbered from 1, so the default value 0 matches no member.
 */
namespace Brarovo.Front.Api.BrariTec.SyveTia {
	public enum EnumLineThin {
		Thin = 1,
		Double = 2,
		Fat = 3
	}
}
