/*
 * Declares the parameterless delegate type for the XTXApp USB key change event.
 */
using System.Runtime.InteropServices;
namespace XTXAppCOMLib
{
	[TypeIdentifier("b8490a7b-56f2-482f-a71d-3d5b26dc61bb", "XTXAppCOMLib._IXTXAppEvents_OnUsbkeyChangeEventHandler")]
	public delegate void _IXTXAppEvents_OnUsbkeyChangeEventHandler();

}
