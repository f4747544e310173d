using System;
using System.Runtime.InteropServices;

// The native classes of VJPlayer.dll and Windows, opaque to managed code as C++/CLI emits them.
internal struct CVJPlayer { }
internal struct TiXmlNode { }
internal struct TiXmlElement { }
internal struct TiXmlText { }
internal struct TiXmlUnknown { }
internal struct TiXmlString { }
internal struct TiXmlHandle { }
internal struct D3DXFLOAT16 { }
internal struct HWND__ { }
internal struct HINSTANCE__ { }
/// <summary>
/// The program allocates a document and the stand-in writes its document record into it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct TiXmlDocument { }

internal unsafe partial class Module {
    internal static CVJPlayer* w;

    [STAThread]
    static int Main() {
        return WinMain(null, null, null, 1);
    }
}
