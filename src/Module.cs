/*
 * Declares native entry points in the player library and in user32, and adds small helpers that
 * read and write native objects directly at fixed byte offsets. WinMain ties them together. It
 * runs the main form on a single-threaded apartment thread. After the form closes, if w is
 * non-null, it starts playback, polls StopPlay until it reports true, and then tears down w with
 * DestroyPlayer followed by delete. The string, node and handle helpers use 32-bit layouts, with
 * four-byte pointer and integer fields at fixed offsets.
 */
using System;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using VJPlayer;

internal unsafe partial class Module {

    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "??2@YAPAXI@Z")]
    public static extern unsafe void* @new(uint size);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "strlen")]
    public static extern unsafe uint strlen(sbyte* str);
    /// <summary>
    /// Under ThisCall the player pointer travels as the implicit object argument. As WinMain shows,
    /// this call runs the destructor but does not free the object's memory.
    /// </summary>
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "??1CVJPlayer@@QAE@XZ")]
    public static extern unsafe void DestroyPlayer(CVJPlayer* player);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "??3@YAXPAX@Z")]
    public static extern unsafe void delete(void* memory);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "??1TiXmlText@@UAE@XZ")]
    public static extern unsafe void DestroyText(TiXmlText* p0, TiXmlText* p1);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "?FirstChild@TiXmlNode@@QBEPAV1@XZ")]
    public static extern unsafe TiXmlNode* FirstChild(TiXmlNode* p0, int p1);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "??1TiXmlNode@@UAE@XZ")]
    public static extern unsafe void DestroyNode(TiXmlNode* node);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "??1TiXmlUnknown@@UAE@XZ")]
    public static extern unsafe void DestroyUnknown(TiXmlUnknown* p0, TiXmlUnknown* p1);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "?Initialize@CVJPlayer@@QAE_NPAD0MPA_N1111@Z")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool InitializePlayer(CVJPlayer* player, sbyte* show, sbyte* media, float bpm, [MarshalAs(UnmanagedType.U1)] bool fullScreen, [MarshalAs(UnmanagedType.U1)] bool vSync, [MarshalAs(UnmanagedType.U1)] bool loop, [MarshalAs(UnmanagedType.U1)] bool mute);
    /// <summary>
    /// The ANSI variant, so text and caption must be null-terminated single-byte strings. It
    /// returns the identifier of the button the user pressed.
    /// </summary>
    [SuppressUnmanagedCodeSecurity, DllImport("USER32", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "MessageBoxA")]
    public static extern unsafe int MessageBoxA(HWND__* window, sbyte* text, sbyte* caption, uint type);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "?SafeInteger@CVJPlayer@@QAEHPAD0H@Z")]
    public static extern unsafe int SafeInteger(TiXmlElement* element, sbyte* name, int defaultValue);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "?SafeFloat@CVJPlayer@@QAEMPAD0M@Z")]
    public static extern unsafe float SafeFloat(TiXmlElement* element, sbyte* name, float defaultValue);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "?SafeString@CVJPlayer@@QAEPADPAD00@Z")]
    public static extern unsafe sbyte* SafeString(TiXmlElement* element, sbyte* name, sbyte* defaultValue);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "?FirstChild@TiXmlNode@@QBEPAV1@PBD@Z")]
    public static extern unsafe TiXmlNode* FirstChildNamed(TiXmlNode* parent, sbyte* name);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "?SetCondenseWhiteSpace@TiXmlDocument@@QAE_N_N@Z")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool SetCondenseWhiteSpace(TiXmlDocument* p0, int p1);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "??4TiXmlDocument@@QAEAAV0@ABV0@@Z")]
    [SpecialName]
    public static extern unsafe TiXmlDocument* AssignDocument(TiXmlDocument* document, sbyte* text);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "?StopPlay@CVJPlayer@@QAE_NXZ")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool StopPlay(CVJPlayer* player);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "?StartPlay@CVJPlayer@@QAEXXZ")]
    public static extern unsafe void StartPlay(CVJPlayer* player);
    [SuppressUnmanagedCodeSecurity, DllImport("VJPlayer.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true, EntryPoint = "_WinMainCRTStartup")]
    public static extern uint _WinMainCRTStartup();
    [SpecialName]
    public static unsafe D3DXFLOAT16* AssignFloat16(D3DXFLOAT16* target, D3DXFLOAT16* source) {
        *(ushort*)target = *(ushort*)source;
        return target;
    }
    [SpecialName]
    public static unsafe CVJPlayer* ResetPlayer(CVJPlayer* player) {
        *(sbyte*)player = 0;
        return player;
    }
    public static unsafe void DestructPlayer(CVJPlayer* player) {
        DestroyPlayer(player);
    }
    /// <summary>
    /// Treats the first four bytes as a 32-bit pointer to the string's buffer and deletes it when
    /// nonzero. It then zeroes the words at offsets 0, 4 and 8, leaving an empty string. A second
    /// call on the same string finds a zero pointer and skips delete, so the buffer is not released
    /// twice.
    /// </summary>
    public static unsafe void FreeString(TiXmlString* str) {
        uint data = *(uint*)str;
        if (data != 0) {
            delete((void*)data);
        }
        *(int*)str = 0;
        *(int*)((nint)str + 4) = 0;
        *(int*)((nint)str + 8) = 0;
    }
    /// <summary>
    /// Performs the same steps as FreeString: delete a nonzero buffer pointer, then zero all three
    /// words.
    /// </summary>
    public static unsafe void ClearString(TiXmlString* str) {
        uint data = *(uint*)str;
        if (data != 0) {
            delete((void*)data);
        }
        *(int*)str = 0;
        *(int*)((nint)str + 4) = 0;
        *(int*)((nint)str + 8) = 0;
    }
    /// <summary>
    /// Reads the node's type field as a 32-bit integer at byte offset 20. There is no null check,
    /// so node must be non-null.
    /// </summary>
    public static unsafe int NodeType(TiXmlNode* node) {
        return *(int*)((nint)node + 20);
    }
    /// <summary>
    /// Returns the node as an element only when its type field at offset 20 equals 1. For example,
    /// a node whose type is 1 comes back as the same pointer, while a null node or any other type
    /// yields null.
    /// </summary>
    public static unsafe TiXmlElement* ToElement(TiXmlNode* node) {
        if (node != null && *(int*)((nint)node + 20) == 1) {
            return (TiXmlElement*)node;
        }
        else {
            return null;
        }
    }
    [SpecialName]
    public static unsafe TiXmlHandle* AssignHandle(TiXmlHandle* target, TiXmlHandle* source) {
        *(int*)target = *(int*)source;
        return target;
    }
    /// <summary>
    /// Application.Run blocks until the main form closes, so playback begins only after the user
    /// has left the form.
    /// </summary>
    public static unsafe int WinMain(HINSTANCE__* hInstance, HINSTANCE__* hPrevInstance, sbyte* lpCmdLine, int nCmdShow) {
        // Windows Forms needs a single-threaded apartment, so this must be set before
        // Application.Run creates the form, unless the thread already has one.
        if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA) {
            System.Threading.Thread.CurrentThread.ApartmentState = ApartmentState.STA;
        }
        System.Windows.Forms.Application.Run(new Form1());
        // Playback is skipped entirely when w is still null after the form has closed.
        if (w != null) {
            StartPlay(w);
            // The loop body is empty: this thread keeps calling StopPlay until it returns true,
            // and is blocked for the whole run.
            while (!StopPlay(w)) {
            }
            if (w != null) {
                // The destructor releases only what the engine owns,
                // and delete then releases the object's own memory.
                DestroyPlayer(w);
                delete(w);
                // Clearing w means no later code is left holding a pointer to freed memory.
                w = null;
            }
        }
        // Returns 0 whether or not playback ran.
        return 0;
    }
    /// <summary>
    /// Always runs the destructor, but frees the memory only when bit 0 of flags is set. With flags
    /// 1 the player is destroyed and deleted; with flags 0 only the destructor runs and the memory
    /// stays allocated. Either way the same pointer value is returned.
    /// </summary>
    public static unsafe void* DeletePlayer(CVJPlayer* player, uint flags) {
        DestroyPlayer(player);
        if ((flags & 1) != 0) {
            delete(player);
        }
        return player;
    }
}
