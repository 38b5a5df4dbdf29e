/*
 * Takes a command and an untyped parameter list and returns a string.
 */
using System.Collections;

namespace PrireFen.IxraVo
{
	public delegate string IxraVoAdminDelegate(string command_, IList params_);
}
