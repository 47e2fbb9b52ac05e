/*
 * Abstract base for layout scripts; it adds nothing to CGui.
 */
using UnityEngine;

namespace IXNOTOR
{
	public abstract class CGuiLayout : CGui {
	}
}
