/*
 * Declares the COM dispatch interface for GetPic, whose single method returns a string for a
 * container name defaulting to empty.
 */
using System;
using System.Runtime.InteropServices;
namespace GETKEYPICLib
{

	// Dispatch interface for GetPic Class
	[ComImport(), Guid("18D06218-A1C5-43E4-9D84-8A5334496BA9"), TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable)]
	public interface IGetPic
	{

		[DispId(1)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetPic([In, MarshalAs(UnmanagedType.BStr)] string bstrConName = "");
	}

}
