internal partial class Module
{
    /// <summary>
    /// Every extern below is bound as an unmanaged entry point with PreserveSig and suppressed
    /// security checks. Native return codes come back unchanged, so a failure shows only as a
    /// sentinel return value, such as -1, zero or a null pointer, never as a managed exception.
    /// Callers must test those values themselves.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void op(std._Lockit* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe std._Lockit* oq(std._Lockit* p0, int p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void os(exception* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void delete(void* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void ot(void* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe exception* ou(exception* p0, exception* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe sbyte* lstrcpyA(sbyte* p0, sbyte* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void* ov(uint p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int strcmp(sbyte* p0, sbyte* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int CloseHandle(void* p0);

    /// <summary>
    /// Winsock socket handles are passed as uint throughout this class. The struct helpers below
    /// store them in 4-byte int fields and cast them back to uint at each call.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern int closesocket(uint p0);

    /// <summary>
    /// The event selection ties network activity on a socket to an event handle. Below, in ko, it
    /// is called with mask 33, which is FD_READ (1) plus FD_CLOSE (32). That single event is then
    /// signalled both when data arrives and when the peer closes.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int WSAEventSelect(uint p0, void* p1, int p2);

    /// <summary>
    /// The event object returned here is stored into a Client at offset 8 by ko. The same handle is
    /// later passed to WSAEventSelect.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void* WSACreateEvent();

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int fclose(_iobuf* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);

    /// <summary>
    /// Winsock must be started before any socket call. lc and lr each call WSACleanup once on
    /// shutdown, so each start must be matched by exactly one of those teardowns.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int WSAStartup(ushort p0, WSAData* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void* @new(uint p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void* CreateEventA(_SECURITY_ATTRIBUTES* p0, int p1, int p2, sbyte* p3);

    /// <summary>
    /// On failure this returns the invalid-socket value rather than throwing. Any caller that
    /// stores the result must check it before binding or connecting.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern uint socket(int p0, int p1, int p2);

    /// <summary>
    /// Used by lc and lr only after the 5000 ms wait on a thread handle has timed out. It ends the
    /// thread with exit code 0 without letting that thread run any cleanup of its own.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int TerminateThread(void* p0, uint p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void* CreateMutexA(_SECURITY_ATTRIBUTES* p0, int p1, sbyte* p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern int listen(uint p0, int p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int bind(uint p0, sockaddr* p1, int p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern ushort htons(ushort p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe hostent* gethostbyname(sbyte* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int gethostname(sbyte* p0, int p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void* memset(void* p0, int p1, uint p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern int WSACleanup();

    /// <summary>
    /// A return of 0x102 means the wait timed out. lc and lr test exactly that value to decide
    /// whether to terminate the thread.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint WaitForSingleObject(void* p0, uint p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int SetEvent(void* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint strlen(sbyte* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void* memcpy(void* p0, void* p1, uint p2);

    /// <summary>
    /// Returns the byte count received, 0 when the peer has closed the connection, or -1 on error.
    /// The buffer is not NUL-terminated by this call.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int recv(uint p0, sbyte* p1, int p2, int p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int getsockopt(uint p0, int p1, int p2, sbyte* p3, int* p4);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int ReleaseMutex(void* p0);

    /// <summary>
    /// The length argument is in/out: it must hold the size of the sockaddr buffer on entry and
    /// receives the actual address length on return.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint accept(uint p0, sockaddr* p1, int* p2);

    /// <summary>
    /// Reading the network events for a socket also resets the event handle passed with it. It is
    /// therefore meant to be called after a wait on that event has returned.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int WSAEnumNetworkEvents(uint p0, void* p1, _WSANETWORKEVENTS* p2);

    /// <summary>
    /// The return value minus the wait-event base gives the index of the first signalled handle in
    /// the array. That index is how a waiting loop can tell which client's event fired.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint WSAWaitForMultipleEvents(uint p0, void** p1, int p2, uint p3, int p4);

    /// <summary>
    /// Returns -1 on error. Both le overloads and ls compare against exactly -1 and treat any other
    /// value, including a partial count, as success.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int send(uint p0, sbyte* p1, int p2, int p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern void Sleep(uint p0);

    /// <summary>
    /// The returned text points into a buffer owned by Winsock, so it must be copied before the
    /// next call overwrites it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe sbyte* inet_ntoa(in_addr p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int connect(uint p0, sockaddr* p1, int p2);

    /// <summary>
    /// Parses a dotted IPv4 string into a network-order address. A malformed string yields the
    /// all-ones value.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint inet_addr(sbyte* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern int __CxxQueryExceptionSize();

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int __CxxDetectRethrow(void* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void ow(std._String_base* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void ox(std.ios_base* p0, int p1, bool p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern bool oy();

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void oz(std._String_base* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void pa(std._Mutex* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void pb(std._Mutex* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void* ov(uint p0, std._DebugHeapTag_t* p1, sbyte* p2, int p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void free(void* p0);

    /// <summary>
    /// Unbounded copy up to the source terminator. nz relies on the caller keeping the path within
    /// the destination's space.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe sbyte* strcpy(sbyte* p0, sbyte* p1);

    /// <summary>
    /// A null sound name stops any sound currently playing. ob and oc rely on that, passing the
    /// stored path to start a sound and null to stop it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int PlaySoundA(sbyte* p0, HINSTANCE__* p1, uint p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int GetOpenFileNameA(tagOFNA* p0);

    /// <summary>
    /// The fourteen arguments are, in order: height, width, escapement, orientation, weight,
    /// italic, underline, strike-out, character set, output precision, clip precision, quality,
    /// pitch-and-family and face name. ol fills them positionally.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe HFONT__* CreateFontA(int p0, int p1, int p2, int p3, int p4, uint p5, uint p6, uint p7, uint p8, uint p9, uint p10, uint p11, uint p12, sbyte* p13);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int DeleteObject(void* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int DestroyWindow(HWND__* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int InvalidateRect(HWND__* p0, tagRECT* p1, int p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int SetWindowTextA(HWND__* p0, sbyte* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int DispatchMessageA(tagMSG* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int TranslateMessage(tagMSG* p0);

    /// <summary>
    /// Returns 0 when WM_QUIT is retrieved and -1 on error. A message loop must therefore test for
    /// greater than zero rather than simply non-zero.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int GetMessageA(tagMSG* p0, HWND__* p1, uint p2, uint p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe HDC__* CreateCompatibleDC(HDC__* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int UpdateWindow(HWND__* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int ShowWindow(HWND__* p0, int p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe HDC__* GetDC(HWND__* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int EnableMenuItem(HMENU__* p0, uint p1, uint p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe HMENU__* GetMenu(HWND__* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int SetScrollInfo(HWND__* p0, int p1, tagSCROLLINFO* p2, int p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe HWND__* CreateWindowExA(uint p0, sbyte* p1, sbyte* p2, uint p3, int p4, int p5, int p6, int p7, HWND__* p8, HMENU__* p9, HINSTANCE__* p10, void* p11);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe ushort RegisterClassA(tagWNDCLASSA* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void* GetStockObject(int p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe HICON__* LoadCursorA(HINSTANCE__* p0, sbyte* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe HICON__* LoadIconA(HINSTANCE__* p0, sbyte* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int SetScrollPos(HWND__* p0, int p1, int p2, int p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int SetScrollRange(HWND__* p0, int p1, int p2, int p3, int p4);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int BitBlt(HDC__* p0, int p1, int p2, int p3, int p4, HDC__* p5, int p6, int p7, uint p8);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void* LoadImageA(HINSTANCE__* p0, sbyte* p1, uint p2, int p3, int p4, uint p5);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int DrawTextA(HDC__* p0, sbyte* p1, int p2, tagRECT* p3, uint p4);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int SetBkMode(HDC__* p0, int p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint SetTextColor(HDC__* p0, uint p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int StretchBlt(HDC__* p0, int p1, int p2, int p3, int p4, HDC__* p5, int p6, int p7, int p8, int p9, uint p10);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int Rectangle(HDC__* p0, int p1, int p2, int p3, int p4);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe HBRUSH__* CreateSolidBrush(uint p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void* SelectObject(HDC__* p0, void* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int GetClientRect(HWND__* p0, tagRECT* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int GetWindowRect(HWND__* p0, tagRECT* p1);

    /// <summary>
    /// Window procedures hand every message they do not handle themselves to this default handler.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int DefWindowProcA(HWND__* p0, uint p1, uint p2, int p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern int MessageBeep(uint p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern void PostQuitMessage(int p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int EndPaint(HWND__* p0, tagPAINTSTRUCT* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe HDC__* BeginPaint(HWND__* p0, tagPAINTSTRUCT* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint CheckMenuItem(HMENU__* p0, uint p1, uint p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int SetDlgItemTextA(HWND__* p0, int p1, sbyte* p2);

    /// <summary>
    /// Copies at most p3 - 1 characters plus a terminator into p2, and returns the number of
    /// characters copied.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint GetDlgItemTextA(HWND__* p0, int p1, sbyte* p2, int p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe HWND__* GetDlgItem(HWND__* p0, int p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int GetWindowTextLengthA(HWND__* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int SetWindowPos(HWND__* p0, HWND__* p1, int p2, int p3, int p4, int p5, uint p6);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int EndDialog(HWND__* p0, int p1);

    /// <summary>
    /// p2, when not null, receives whether the control's text parsed as a number. p3 selects signed
    /// parsing.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint GetDlgItemInt(HWND__* p0, int p1, int* p2, int p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int CheckDlgButton(HWND__* p0, int p1, uint p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int SetDlgItemInt(HWND__* p0, int p1, uint p2, int p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void GetLocalTime(_SYSTEMTIME* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int ChooseColorA(tagCHOOSECOLORA* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int ChooseFontA(tagCHOOSEFONTA* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int GetObjectA(void* p0, int p1, void* p2);

    /// <summary>
    /// The libjpeg entry points that follow are used in a fixed order. It is: jpeg_std_error,
    /// jpeg_CreateDecompress, jpeg_stdio_src, jpeg_read_header, jpeg_start_decompress,
    /// jpeg_read_scanlines repeated per row, jpeg_finish_decompress and then
    /// jpeg_destroy_decompress. Calling them out of order is an error in that library.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void jpeg_destroy_decompress(jpeg_decompress_struct* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe byte jpeg_finish_decompress(jpeg_decompress_struct* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint SetPixel(HDC__* p0, int p1, int p2, uint p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint jpeg_read_scanlines(jpeg_decompress_struct* p0, byte** p1, uint p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe byte jpeg_start_decompress(jpeg_decompress_struct* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern void exit(int p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe HBITMAP__* CreateCompatibleBitmap(HDC__* p0, int p1, int p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe int jpeg_read_header(jpeg_decompress_struct* p0, byte p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void jpeg_stdio_src(jpeg_decompress_struct* p0, _iobuf* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe void jpeg_CreateDecompress(jpeg_decompress_struct* p0, int p1, uint p2);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe jpeg_error_mgr* jpeg_std_error(jpeg_error_mgr* p0);

    /// <summary>
    /// fread and fwrite return the count of whole elements transferred, not bytes. A short count
    /// means end of file or an error.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint fread(void* p0, uint p1, uint p2, _iobuf* p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern unsafe uint fwrite(void* p0, uint p1, uint p2, _iobuf* p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern uint _WinMainCRTStartup();

    /// <summary>
    /// Copies exactly one character from _Right to _Left. No terminator is written.
    /// </summary>
    unsafe public static void jf(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Delegates to strlen, so _First must be NUL-terminated. The count excludes the terminator:
    /// "abc" gives 3.
    /// </summary>
    unsafe public static uint jg(sbyte* _First)
    {
        uint _Count = strlen(_First);

        return _Count;
    }

    /// <summary>
    /// Copies _Count bytes with memcpy and returns the destination. The two ranges must not
    /// overlap; use ji when they can.
    /// </summary>
    unsafe public static sbyte* jh(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        void* _Ret = memcpy(_First1, _First2, _Count);

        return (sbyte*)_Ret;
    }

    /// <summary>
    /// Copies _Count bytes with memmove, which allows overlapping ranges. The erase helpers my and
    /// nc depend on that when shifting a string's tail left inside its own buffer.
    /// </summary>
    unsafe public static sbyte* ji(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        void* _Ret = memmove(_First1, _First2, _Count);

        return (sbyte*)_Ret;
    }

    /// <summary>
    /// Widens a character through byte so that negative sbyte values come back as 128 to 255 rather
    /// than as negative ints. For example, -1 becomes 255, while 'A' (65) stays 65.
    /// </summary>
    unsafe public static int jj(sbyte* _Ch)
    {
        byte _Ret = (byte)(*_Ch);

        return _Ret;
    }

    /// <summary>
    /// Tests two ints for equality by subtracting them. In unchecked arithmetic the difference is
    /// zero only when both values are equal, even if the subtraction wraps. So 7 and 7 give true,
    /// and int.MinValue and 1 give false.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool jk(int* _Left, int* _Right)
    {
        byte _Ret = (byte)(0 == (*_Left - *_Right) ? 1 : 0);

        return _Ret != 0;
    }

    /// <summary>
    /// Always returns -1. That is the sentinel value compared against elsewhere.
    /// </summary>
    public static int jl()
    {
        int _Ret = -1;

        return _Ret;
    }

    /// <summary>
    /// Assignment-style helper that copies nothing. It returns the left operand unchanged, so any
    /// state in _Rhs is ignored.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static std.a* jm(std.a* _Ret, std.a* _Rhs)
    {
        return _Ret;
    }

    /// <summary>
    /// Reads the string embedded 12 bytes into the runtime_error object. It returns that string's
    /// characters through lw, which picks the inline or heap buffer.
    /// </summary>
    unsafe public static sbyte* jo(std.runtime_error* _Ret)
    {
        sbyte* _Ret1 = lw((std.b*)((nint)_Ret + 12));

        return _Ret1;
    }

    /// <summary>
    /// Assignment that delegates to jr. It moves the single int field from _Right, leaving _Right
    /// zeroed.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static std._Timevec* jq(std._Timevec* _Ret, std._Timevec* _Right)
    {
        jr(_Ret, _Right);

        return _Ret;
    }

    /// <summary>
    /// Transfers ownership of the first int field. The value is copied to _Ret and _Right is
    /// zeroed, so only one of the two objects holds it afterwards.
    /// </summary>
    unsafe public static std._Timevec* jr(std._Timevec* _Ret, std._Timevec* _Right)
    {
        *(int*)_Ret = *(int*)_Right;
        *(int*)_Right = 0;
        std._Timevec* _Ret1 = _Ret;

        return _Ret1;
    }

    /// <summary>
    /// Assigns one string into another by reinterpreting both as std.aa and passing them to ly.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static std._DebugHeapString* js(std._DebugHeapString* _Ret, std._DebugHeapString* _Right)
    {
        ly((std.aa*)_Ret, (std.aa*)_Right);

        return _Ret;
    }

    /// <summary>
    /// Copies the leading int of _Right into _Ret, then passes that copied value to jt.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static std.locale* ju(std.locale* _Ret, std.locale* _Right)
    {
        *(int*)_Ret = *(int*)_Right;
        jt(*(int*)_Ret);

        return _Ret;
    }

    /// <summary>
    /// Returns the int at offset 4 of the stream base. jy, jz and md treat that int as the stream's
    /// state bit set.
    /// </summary>
    unsafe public static int jx(std.ios_base* _Ret)
    {
        int _Ret1 = *(int*)((nint)_Ret + 4);

        return _Ret1;
    }

    /// <summary>
    /// True only when the whole state word is zero. Any set bit makes it false.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool jy(std.ios_base* _Ret)
    {
        byte _Ret1 = (byte)(0 == jx(_Ret) ? 1 : 0);

        return _Ret1 != 0;
    }

    /// <summary>
    /// True when either bit 2 or bit 4 of the state is set (mask 6). A state of 1 alone gives
    /// false, while 2, 4 or 6 give true.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool jz(std.ios_base* _Ret)
    {
        int _Ret1;
        if (0 == (jx(_Ret) & 6))
        {
            _Ret1 = 0;
        }
        else
        {
            _Ret1 = 1;
        }
        byte _Ret2 = (byte)_Ret1;

        return _Ret2 != 0;
    }

    /// <summary>
    /// Returns the int stored 12 bytes into the stream base object.
    /// </summary>
    unsafe public static int ka(std.ios_base* _Ret)
    {
        int _Ret1 = *(int*)((nint)_Ret + 12);

        return _Ret1;
    }

    /// <summary>
    /// Reads the int at offset 20 of the stream base. The overload below writes that same slot.
    /// </summary>
    unsafe public static int kb(std.ios_base* _Ret)
    {
        int _Ret1 = *(int*)((nint)_Ret + 20);

        return _Ret1;
    }

    /// <summary>
    /// Swaps in a new value at offset 20 and returns the previous one. For example, with 8 stored,
    /// passing 0 leaves 0 behind and returns 8.
    /// </summary>
    unsafe public static int kb(std.ios_base* _Ret, int _Newwidth)
    {
        int _Ret1 = *(int*)((nint)_Ret + 20);
        *(int*)((nint)_Ret + 20) = _Newwidth;
        int _Ret2 = _Ret1;

        return _Ret2;
    }

    /// <summary>
    /// Passes the value 10 to mb, then calls mc on the same stream. It returns the stream so calls
    /// can be chained.
    /// </summary>
    unsafe public static std.d* kf(std.d* _Ostr)
    {
        mb(_Ostr, 10);
        mc(_Ostr);
        std.d* _Ret1 = _Ostr;

        return _Ret1;
    }

    /// <summary>
    /// Client layout as used by this class: offset 0 holds the name buffer, 4 its size, 8 an event
    /// handle, 12 the socket and 16 the next Client. Pointers sit in 4-byte int slots, so these
    /// offsets only hold in a 32-bit process. The constructor stores the link and size first,
    /// because the buffer request and the copy both read the size back from offset 4.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static Client* kg(Client* _Ret, sbyte* _pseudo, int taille, Client* _suivant)
    {
        *(int*)((nint)_Ret + 16) = (int)_suivant;
        *(int*)((nint)_Ret + 4) = taille;
        // The value returned by ov for the stored size becomes the name buffer at offset 0.
        // CopieBornee then writes at most taille bytes into it.
        int _Ret1 = (int)ov((uint)(*(int*)((nint)_Ret + 4)));
        *(int*)_Ret = _Ret1;
        CopieBornee((sbyte*)*(int*)_Ret, _pseudo, *(int*)((nint)_Ret + 4));

        return _Ret;
    }

    /// <summary>
    /// Copies src into a buffer of taille bytes, truncating to taille - 1 characters and always
    /// writing a terminator. Example: taille 4 and src "abcdef" give strlen 6, which is clamped to
    /// 3, leaving "abc" followed by 0. A null dest or a taille of 0 or less writes nothing.
    /// </summary>
    unsafe private static void CopieBornee(sbyte* dest, sbyte* src, int taille)
    {
        if (dest == null || taille <= 0)
        {
            return;
        }
        // src must itself be NUL-terminated, because its length comes from strlen before the
        // clamp.
        uint n = strlen(src);
        if (n > (uint)(taille - 1))
        {
            n = (uint)(taille - 1);
        }
        memcpy(dest, src, n);
        // The terminator goes at index n, which is at most taille - 1, so it stays inside the
        // buffer.
        dest[n] = 0;
    }

    /// <summary>
    /// Client teardown: hands the name buffer pointer from offset 0 to ot. The other fields are
    /// left as they are.
    /// </summary>
    unsafe public static void kh(Client* _Ret)
    {
        ot((void*)*(int*)_Ret);
    }

    /// <summary>
    /// Renames a Client in place. The old buffer at offset 0 is first passed to ot, then a buffer
    /// for the new size is obtained and the new name copied in with the same truncation rule as the
    /// constructor. The link, socket and event fields are not touched.
    /// </summary>
    unsafe public static void ki(Client* _Ret, sbyte* _pseudo, int taille)
    {
        ot((void*)*(int*)_Ret);
        *(int*)((nint)_Ret + 4) = taille;
        int _Ret1 = (int)ov((uint)(*(int*)((nint)_Ret + 4)));
        *(int*)_Ret = _Ret1;
        CopieBornee((sbyte*)*(int*)_Ret, _pseudo, *(int*)((nint)_Ret + 4));
    }

    /// <summary>
    /// Initialises only the list head at offset 4 to null. The count at offset 0 and the capacity
    /// at offset 8 keep whatever the memory already held, so they must be set elsewhere before ko
    /// is used.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static ClientListe* kj(ClientListe* _Ret)
    {
        *(int*)((nint)_Ret + 4) = 0;

        return _Ret;
    }

    /// <summary>
    /// Teardown for the client list; all the work is done by kp.
    /// </summary>
    unsafe public static void kk(ClientListe* _Ret)
    {
        kp(_Ret);
    }

    /// <summary>
    /// Destructor wrapper: always runs kh on the Client. It then releases the object's own memory
    /// with delete only when bit 0 of _Where is set, so the same routine serves both objects
    /// embedded in others and objects allocated on their own. The pointer is returned either way.
    /// </summary>
    unsafe public static void* kn(Client* _Ret, uint _Where)
    {
        kh(_Ret);
        if ((_Where & 1) != 0)
        {
            delete(_Ret);
        }
        Client* _Ret1 = _Ret;

        return _Ret1;
    }

    /// <summary>
    /// Adds a client at the front of the list. It returns false without touching the client when
    /// the count at offset 0 has reached the limit at offset 8. For example, with a limit of 2 and
    /// a count of 2 the client is rejected.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool ko(ClientListe* _Ret, Client* clt)
    {
        int _Ret1;
        // The test is limit <= count rather than ==, so a count that has somehow passed the limit
        // also refuses further clients.
        if (*(int*)((nint)_Ret + 8) <= *(int*)_Ret)
        {
            _Ret1 = 0;
        }
        else
        {
            *(int*)((nint)clt + 8) = (int)WSACreateEvent();
            // The event is created and attached to the client's socket before linking. That way a
            // client is never in the list without an event that a wait can watch.
            WSAEventSelect((uint)(*(int*)((nint)clt + 12)), (void*)*(int*)((nint)clt + 8), 33);
            // When the list is empty the client becomes the head without its link at offset 16
            // being written. Its next pointer is whatever it already held, for example the
            // _suivant value given to kg.
            if (0 == *(int*)((nint)_Ret + 4))
            {
                *(int*)((nint)_Ret + 4) = (int)clt;
                *(int*)_Ret = *(int*)_Ret + 1;
                _Ret1 = 1;
            }
            else
            {
                *(int*)((nint)clt + 16) = *(int*)((nint)_Ret + 4);
                *(int*)((nint)_Ret + 4) = (int)clt;
                *(int*)_Ret = *(int*)_Ret + 1;
                _Ret1 = 1;
            }
        }

        return _Ret1 != 0;
    }

    /// <summary>
    /// Builds a Message from a sender and a text. Its layout is: offset 0 a copy of the sender's
    /// name, 8 the text and 12 the next link. The name copy uses the sender's stored size from
    /// offset 4, and the text copy uses longueur. Each copy is truncated to its size minus one, so
    /// longueur 5 and text "hello!" store "hell".
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static Message* kq(Message* _Ret, Client* _envoyeur, sbyte* _mess, int longueur)
    {
        int _Ret1 = (int)ov((uint)(*(int*)((nint)_envoyeur + 4)));
        *(int*)_Ret = _Ret1;
        CopieBornee((sbyte*)*(int*)_Ret, (sbyte*)*(int*)_envoyeur, *(int*)((nint)_envoyeur + 4));
        int _Ret2 = (int)ov((uint)longueur);
        *(int*)((nint)_Ret + 8) = _Ret2;
        CopieBornee((sbyte*)*(int*)((nint)_Ret + 8), _mess, longueur);
        *(int*)((nint)_Ret + 12) = 0;

        return _Ret;
    }

    /// <summary>
    /// Frees in reverse order of construction: the text at offset 8 is passed to ot first, then the
    /// name at offset 0.
    /// </summary>
    unsafe public static void kr(Message* _Ret)
    {
        ot((void*)*(int*)((nint)_Ret + 8));
        ot((void*)*(int*)_Ret);
    }

    /// <summary>
    /// Empty list: head at offset 4 and count at offset 0 both start at zero, unlike kj, which sets
    /// only the head.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static MessageListe* ks(MessageListe* _Ret)
    {
        *(int*)((nint)_Ret + 4) = 0;
        *(int*)_Ret = 0;

        return _Ret;
    }

    /// <summary>
    /// Teardown for the message list; all the work is done by kx.
    /// </summary>
    unsafe public static void kt(MessageListe* _Ret)
    {
        kx(_Ret);
    }

    /// <summary>
    /// Same deleting-destructor pattern as kn. kr always runs, and bit 0 of _Where decides whether
    /// delete is applied to the Message itself.
    /// </summary>
    unsafe public static void* kv(Message* _Ret, uint _Where)
    {
        kr(_Ret);
        if ((_Where & 1) != 0)
        {
            delete(_Ret);
        }
        Message* _Ret1 = _Ret;

        return _Ret1;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool kw(MessageListe* _Ret, Message* msg)
    {
        int _Ret1;
        if (0 == *(int*)((nint)_Ret + 4))
        {
            *(int*)((nint)_Ret + 4) = (int)msg;
            *(int*)_Ret = *(int*)_Ret + 1;
            _Ret1 = 1;
        }
        else
        {
            *(int*)((nint)msg + 12) = *(int*)((nint)_Ret + 4);
            *(int*)((nint)_Ret + 4) = (int)msg;
            *(int*)_Ret = *(int*)_Ret + 1;
            _Ret1 = 1;
        }

        return _Ret1 != 0;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool lc(Serveur* _Ret)
    {
        SetEvent((void*)*(int*)((nint)_Ret + 24));
        if (0x102 == WaitForSingleObject((void*)*(int*)((nint)_Ret + 20), 5000))
        {
            TerminateThread((void*)*(int*)((nint)_Ret + 20), 0);
        }
        CloseHandle((void*)*(int*)((nint)_Ret + 20));
        *(int*)((nint)_Ret + 20) = 0;
        closesocket((uint)(*(int*)_Ret));
        WSACleanup();
        CloseHandle((void*)*(int*)((nint)_Ret + 56));
        bool _Ret1 = true;

        return _Ret1;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool le(Serveur* _Ret, sbyte* message, int mess_long)
    {
        Client* _First1 = (Client*)*(int*)((nint)_Ret + 44);
        while (_First1 != null)
        {
            // mess_long is sent as given, with no terminator added. Whether a trailing NUL is
            // included is up to the caller.
            if (-1 == send((uint)(*(int*)((nint)_First1 + 12)), message, mess_long, 0))
            {
                return false;
            }
            _First1 = (Client*)*(int*)((nint)_First1 + 16);
        }

        return true;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool le(Serveur* _Ret, sbyte* message, int mess_long, Client* clt)
    {
        int _Ret1;
        if (-1 == send((uint)(*(int*)((nint)clt + 12)), message, mess_long, 0))
        {
            _Ret1 = 0;
        }
        else
        {
            _Ret1 = 1;
        }

        return _Ret1 != 0;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool lf(Serveur* _Ret, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _prive, sbyte* _passwd)
    {
        *(bool*)((nint)_Ret + 32) = _prive;
        if (0 != *(byte*)((nint)_Ret + 32))
        {
            *(int*)((nint)_Ret + 36) = (int)_passwd;
        }
        bool _Ret1 = true;

        return _Ret1;
    }

    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static Post* lg(Post* _Ret, sbyte* mess, int mess_long)
    {
        int _Ret1 = (int)ov((uint)mess_long);
        *(int*)_Ret = _Ret1;
        CopieBornee((sbyte*)*(int*)_Ret, mess, mess_long);
        *(int*)((nint)_Ret + 4) = 0;

        return _Ret;
    }

    /// <summary>
    /// Post teardown: hands the text pointer at offset 0 to ot. The link is not followed.
    /// </summary>
    unsafe public static void lh(Post* _Ret)
    {
        ot((void*)*(int*)_Ret);
    }

    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static PostListe* li(PostListe* _Ret)
    {
        *(int*)_Ret = 0;
        *(int*)((nint)_Ret + 4) = 0;

        return _Ret;
    }

    /// <summary>
    /// Teardown for the post list; all the work is done by ll.
    /// </summary>
    unsafe public static void lj(PostListe* _Ret)
    {
        ll(_Ret);
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool lk(PostListe* _Ret, Post* msg)
    {
        int _Ret1;
        if (0 == *(int*)((nint)_Ret + 4))
        {
            *(int*)((nint)_Ret + 4) = (int)msg;
            *(int*)_Ret = *(int*)_Ret + 1;
            _Ret1 = 1;
        }
        else
        {
            *(int*)((nint)msg + 4) = *(int*)((nint)_Ret + 4);
            *(int*)((nint)_Ret + 4) = (int)msg;
            *(int*)_Ret = *(int*)_Ret + 1;
            _Ret1 = 1;
        }

        return _Ret1 != 0;
    }

    /// <summary>
    /// Deleting-destructor pattern for Post. lh always runs, and delete is applied only when bit 0
    /// of _Where is set.
    /// </summary>
    unsafe public static void* lm(Post* _Ret, uint _Where)
    {
        lh(_Ret);
        if ((_Where & 1) != 0)
        {
            delete(_Ret);
        }
        Post* _Ret1 = _Ret;

        return _Ret1;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool lr(Conexion* _Ret)
    {
        SetEvent((void*)*(int*)((nint)_Ret + 48));
        if (0x102 == WaitForSingleObject((void*)*(int*)((nint)_Ret + 44), 5000))
        {
            TerminateThread((void*)*(int*)((nint)_Ret + 44), 0);
        }
        CloseHandle((void*)*(int*)((nint)_Ret + 44));
        *(int*)((nint)_Ret + 44) = 0;
        closesocket((uint)(*(int*)((nint)_Ret + 20)));
        WSACleanup();
        bool _Ret1 = true;

        return _Ret1;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool ls(Conexion* _Ret, sbyte* message, int mess_long)
    {
        int _Ret1;
        if (-1 == send((uint)(*(int*)((nint)_Ret + 20)), message, mess_long, 0))
        {
            _Ret1 = 0;
        }
        else
        {
            _Ret1 = 1;
        }

        return _Ret1 != 0;
    }

    /// <summary>
    /// Resets the string through mi with _Built true, which releases a heap buffer if one is in
    /// use.
    /// </summary>
    unsafe public static void lv(std.b* _Ret)
    {
        mi(_Ret, true);
    }

    /// <summary>
    /// Returns the readable character pointer, chosen by mh from the capacity field.
    /// </summary>
    unsafe public static sbyte* lw(std.b* _Ret)
    {
        sbyte* _Ret1 = mh(_Ret);

        return _Ret1;
    }

    /// <summary>
    /// Returns the length stored at offset 20 of the string object. The erase and assign helpers
    /// below clamp their offsets against it.
    /// </summary>
    unsafe public static uint lx(std.b* _Ret)
    {
        int _Ret1 = *(int*)((nint)_Ret + 20);

        return (uint)_Ret1;
    }

    /// <summary>
    /// Counterpart of lv for the std.aa string type, delegating to mn.
    /// </summary>
    unsafe public static void lz(std.aa* _Ret)
    {
        mn(_Ret, true);
    }

    /// <summary>
    /// Adds bits to the stream state without clearing any. A _State of 0 returns early, so mp is
    /// never called for a no-op. For example, a current state of 2 with _State 4 passes 6 on to mp.
    /// </summary>
    unsafe public static void md(std.ab* _Ret, int _State, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _Except)
    {
        if (_State != 0)
        {
            mp(_Ret, jx((std.ios_base*)_Ret) | _State, _Except);
        }
    }

    /// <summary>
    /// Returns the pointer stored at offset 40 of the stream object. mp treats a zero in that slot
    /// as a reason to add bit 4.
    /// </summary>
    unsafe public static std.ac* me(std.ab* _Ret)
    {
        int _Ret1 = *(int*)((nint)_Ret + 40);

        return (std.ac*)_Ret1;
    }

    /// <summary>
    /// Allocator-style assignment that forwards to mk. mk returns its target without copying
    /// anything.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static std.z* mf(std.z* _Ret, std.z* _Right)
    {
        mk((std.y*)_Ret, (std.y*)_Right);

        return _Ret;
    }

    /// <summary>
    /// Assigns part of _Right to _Ret, starting at _Roff. The length is min(_Count, size of _Right
    /// - _Roff). Example: _Right has size 10, _Roff is 3 and _Count is 4, so _Num = min(4, 7) = 4
    /// and characters 3 to 6 are taken. An _Roff beyond the size of _Right first calls ow.
    /// </summary>
    unsafe public static std.b* mg(std.b* _Ret, std.b* _Right, uint _Roff, uint _Count)
    {
        if (lx(_Right) < _Roff)
        {
            ow((std._String_base*)_Ret);
        }
        uint _Num = lx(_Right) - _Roff;
        if (_Count < _Num)
        {
            _Num = _Count;
        }
        // When the source and target are the same object, copying would read from the buffer being
        // overwritten. Instead, the string is trimmed in place: everything from _Roff + _Num
        // onwards is erased first, then the first _Roff characters. In the example above, erasing
        // from 7 and then erasing 0 to 2 leaves the original characters 3 to 6.
        if (_Ret == _Right)
        {
            my(_Ret, _Roff + _Num, db);
            my(_Ret, 0u, _Roff);
        }
        else if (na(_Ret, _Num, true))
        {
            // The source address is read through mh after na has run. The target buffer pointer is
            // fetched afterwards with pc, because na may have moved the target to a new buffer.
            jh(pc(_Ret), (sbyte*)((nint)mh(_Right) + (int)_Roff), _Num);
            mz(_Ret, _Num);
        }
        std.b* _Ret1 = _Ret;

        return _Ret1;
    }

    /// <summary>
    /// Picks where the characters live using the capacity at offset 24. At 16 or more, the int at
    /// offset 4 is a pointer to a separate buffer. Below 16, the characters sit inline starting at
    /// offset 4. For example, capacity 15 reads inline and capacity 31 follows the pointer.
    /// </summary>
    unsafe public static sbyte* mh(std.b* _Ret)
    {
        nint _Ret1;
        if (16u <= (uint)(*(int*)((nint)_Ret + 24)))
        {
            _Ret1 = *(int*)((nint)_Ret + 4);
        }
        else
        {
            _Ret1 = (nint)_Ret + 4;
        }

        return (sbyte*)_Ret1;
    }

    /// <summary>
    /// Releases a separate buffer only when _Built is true and the capacity is 16 or more. The size
    /// passed to nb is capacity + 1 to cover the terminator. Then the capacity is reset to 15, the
    /// inline mode, and mz is called with 0.
    /// </summary>
    unsafe public static void mi(std.b* _Ret, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _Built)
    {
        if (_Built && 16u <= (uint)(*(int*)((nint)_Ret + 24)))
        {
            nb((std.y*)_Ret, pc(_Ret), (uint)(*(int*)((nint)_Ret + 24) + 1));
        }
        *(int*)((nint)_Ret + 24) = 15;
        mz(_Ret, 0u);
    }

    /// <summary>
    /// Constructs the allocator part by forwarding to mk, which leaves the object as it is and
    /// returns it.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static std.ad* mj(std.ad* _Ret, std.y* _Al)
    {
        mk((std.y*)_Ret, _Al);

        return _Ret;
    }

    /// <summary>
    /// Empty allocator copy that returns its target. The second argument is ignored.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static std.y* mk(std.y* _Ret, std.y* __unnamed000)
    {
        return _Ret;
    }

    /// <summary>
    /// Same substring-assign algorithm as mg, for the std.aa string type. It uses nd for the size,
    /// nc for the in-place erases, nf to reserve room, pd for the target buffer and ne with the
    /// copied length.
    /// </summary>
    unsafe public static std.aa* ml(std.aa* _Ret, std.aa* _Right, uint _Roff, uint _Count)
    {
        if (nd(_Right) < _Roff)
        {
            ow((std._String_base*)_Ret);
        }
        uint _Num = nd(_Right) - _Roff;
        if (_Count < _Num)
        {
            _Num = _Count;
        }
        if (_Ret == _Right)
        {
            nc(_Ret, _Roff + _Num, dz);
            nc(_Ret, 0u, _Roff);
        }
        else if (nf(_Ret, _Num, true))
        {
            jh(pd(_Ret), (sbyte*)((nint)mm(_Right) + (int)_Roff), _Num);
            ne(_Ret, _Num);
        }
        std.aa* _Ret1 = _Ret;

        return _Ret1;
    }

    /// <summary>
    /// Same inline-or-heap choice as mh, for std.aa: capacity 16 or more follows the pointer at
    /// offset 4, otherwise the inline bytes at offset 4 are used.
    /// </summary>
    unsafe public static sbyte* mm(std.aa* _Ret)
    {
        nint _Ret1;
        if (16u <= (uint)(*(int*)((nint)_Ret + 24)))
        {
            _Ret1 = *(int*)((nint)_Ret + 4);
        }
        else
        {
            _Ret1 = (nint)_Ret + 4;
        }

        return (sbyte*)_Ret1;
    }

    /// <summary>
    /// std.aa version of mi. Its buffer goes to ng and from there to nv, not to nb's delete. The
    /// capacity is then reset to 15 and ne is called with 0.
    /// </summary>
    unsafe public static void mn(std.aa* _Ret, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _Built)
    {
        if (_Built && 16u <= (uint)(*(int*)((nint)_Ret + 24)))
        {
            ng((std.z*)_Ret, pd(_Ret), (uint)(*(int*)((nint)_Ret + 24) + 1));
        }
        *(int*)((nint)_Ret + 24) = 15;
        ne(_Ret, 0u);
    }

    /// <summary>
    /// Builds the allocator part of std.ae through mf, which in turn forwards to mk.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static std.ae* mo(std.ae* _Ret, std.z* _Al)
    {
        mf((std.z*)_Ret, _Al);

        return _Ret;
    }

    /// <summary>
    /// Forwards the new state to ox. When the pointer slot at offset 40 is zero, bit 4 is ORed in
    /// first. So a stream with no object in that slot never reports a state without bit 4: passing
    /// 2 gives 6.
    /// </summary>
    unsafe public static void mp(std.ab* _Ret, int _State, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _Except)
    {
        int _State1;
        if (0 == *(int*)((nint)_Ret + 40))
        {
            _State1 = _State | 4;
        }
        else
        {
            _State1 = _State;
        }
        ox((std.ios_base*)_Ret, _State1, _Except);
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool ms(std.d.sentry* _Ret)
    {
        byte _Ret1 = *(byte*)((nint)_Ret + 4);

        return _Ret1 != 0;
    }

    /// <summary>
    /// Passes the std._Mutex embedded at offset 4 of the std.ac object to pa. nl passes the same
    /// mutex to pb.
    /// </summary>
    unsafe public static void mv(std.ac* _Ret)
    {
        pa((std._Mutex*)((nint)_Ret + 4));
    }

    /// <summary>
    /// Erases _Count characters at _Off. _Count is clamped to size - _Off, and an _Off past the
    /// size first calls ow. Example: size 10, _Off 2 and _Count 3 move the 5 trailing characters
    /// from index 5 down to index 2 with memmove, giving a new size of 7. A clamped count of 0
    /// leaves the string untouched.
    /// </summary>
    unsafe public static std.b* my(std.b* _Ret, uint _Off, uint _Count)
    {
        if ((uint)(*(int*)((nint)_Ret + 20)) < _Off)
        {
            ow((std._String_base*)_Ret);
        }
        if ((uint)(*(int*)((nint)_Ret + 20) - (int)_Off) < _Count)
        {
            _Count = (uint)(*(int*)((nint)_Ret + 20)) - _Off;
        }
        if (0u < _Count)
        {
            // The move length is size - _Off - _Count. This shifts everything after the erased
            // range, and memmove handles the overlap between the two ranges.
            ji((sbyte*)((nint)pc(_Ret) + (int)_Off), (sbyte*)((nint)pc(_Ret) + (int)_Off + (int)_Count), (uint)(*(int*)((nint)_Ret + 20)) - _Off - _Count);
            uint _Newsize = (uint)(*(int*)((nint)_Ret + 20)) - _Count;
            // _Trim is false here, so na never shrinks the buffer back to inline storage during an
            // erase. It only records the new size through mz when that size is above 0.
            if (na(_Ret, _Newsize, false))
            {
                mz(_Ret, _Newsize);
            }
        }
        std.b* _Ret1 = _Ret;

        return _Ret1;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool na(std.b* _Ret, uint _Newsize, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _Trim)
    {
        if (nn(_Ret) < _Newsize)
        {
            oz((std._String_base*)_Ret);
        }
        if ((uint)(*(int*)((nint)_Ret + 24)) < _Newsize)
        {
            uint _Count;
            if (_Trim)
            {
                _Count = 0u;
            }
            else
            {
                _Count = (uint)(*(int*)((nint)_Ret + 20));
            }
            no(_Ret, _Newsize, _Count);
        }
        else if (_Trim && _Newsize < 16u)
        {
            mi(_Ret, true);
        }
        else if (0u == _Newsize)
        {
            mz(_Ret, 0u);
        }
        // Returns true only for a _Newsize above 0. Callers such as mg and my use that to skip the
        // copy or the size update for empty results.
        byte _Ret1 = (byte)(0u < _Newsize ? 1 : 0);

        return _Ret1 != 0;
    }

    /// <summary>
    /// Returns the writable character pointer. It uses the same capacity test as mh, so after a
    /// reallocation it must be read again rather than cached.
    /// </summary>
    unsafe public static sbyte* pc(std.b* _Ret)
    {
        nint _Ret1;
        if (16u <= (uint)(*(int*)((nint)_Ret + 24)))
        {
            _Ret1 = *(int*)((nint)_Ret + 4);
        }
        else
        {
            _Ret1 = (nint)_Ret + 4;
        }

        return (sbyte*)_Ret1;
    }

    /// <summary>
    /// Releases a string's separate buffer with delete. The size argument is accepted but not used.
    /// </summary>
    unsafe public static void nb(std.y* _Ret, sbyte* _Ptr, uint __unnamed001)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Same erase algorithm as my, for std.aa: clamp the count, shift the tail with memmove, then
    /// record the reduced size through nf and ne.
    /// </summary>
    unsafe public static std.aa* nc(std.aa* _Ret, uint _Off, uint _Count)
    {
        if ((uint)(*(int*)((nint)_Ret + 20)) < _Off)
        {
            ow((std._String_base*)_Ret);
        }
        if ((uint)(*(int*)((nint)_Ret + 20) - (int)_Off) < _Count)
        {
            _Count = (uint)(*(int*)((nint)_Ret + 20)) - _Off;
        }
        if (0u < _Count)
        {
            ji((sbyte*)((nint)pd(_Ret) + (int)_Off), (sbyte*)((nint)pd(_Ret) + (int)_Off + (int)_Count), (uint)(*(int*)((nint)_Ret + 20)) - _Off - _Count);
            uint _Newsize = (uint)(*(int*)((nint)_Ret + 20)) - _Count;
            if (nf(_Ret, _Newsize, false))
            {
                ne(_Ret, _Newsize);
            }
        }
        std.aa* _Ret1 = _Ret;

        return _Ret1;
    }

    /// <summary>
    /// Returns the length at offset 20 of a std.aa string. ml and nc clamp against it.
    /// </summary>
    unsafe public static uint nd(std.aa* _Ret)
    {
        int _Ret1 = *(int*)((nint)_Ret + 20);

        return (uint)_Ret1;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool nf(std.aa* _Ret, uint _Newsize, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _Trim)
    {
        if (np(_Ret) < _Newsize)
        {
            oz((std._String_base*)_Ret);
        }
        if ((uint)(*(int*)((nint)_Ret + 24)) < _Newsize)
        {
            uint _Count;
            if (_Trim)
            {
                _Count = 0u;
            }
            else
            {
                _Count = (uint)(*(int*)((nint)_Ret + 20));
            }
            nq(_Ret, _Newsize, _Count);
        }
        else if (_Trim && _Newsize < 16u)
        {
            mn(_Ret, true);
        }
        else if (0u == _Newsize)
        {
            ne(_Ret, 0u);
        }
        byte _Ret1 = (byte)(0u < _Newsize ? 1 : 0);

        return _Ret1 != 0;
    }

    /// <summary>
    /// Writable character pointer for std.aa. At capacity 16 or more it follows the pointer at
    /// offset 4; otherwise it uses the inline bytes at the same offset.
    /// </summary>
    unsafe public static sbyte* pd(std.aa* _Ret)
    {
        nint _Ret1;
        if (16u <= (uint)(*(int*)((nint)_Ret + 24)))
        {
            _Ret1 = *(int*)((nint)_Ret + 4);
        }
        else
        {
            _Ret1 = (nint)_Ret + 4;
        }

        return (sbyte*)_Ret1;
    }

    /// <summary>
    /// Releases a std.aa buffer through nv, which skips a null pointer. The size argument is
    /// ignored.
    /// </summary>
    unsafe public static void ng(std.z* _Ret, sbyte* _Ptr, uint __unnamed001)
    {
        nv(_Ptr);
    }

    /// <summary>
    /// Returns the pointer stored at offset 44 of the stream object, cast to std.d*.
    /// </summary>
    unsafe public static std.d* ni(std.ab* _Ret)
    {
        int _Ret1 = *(int*)((nint)_Ret + 44);

        return (std.d*)_Ret1;
    }

    /// <summary>
    /// Counterpart of mv: passes the same mutex at offset 4 of std.ac to pb.
    /// </summary>
    unsafe public static void nl(std.ac* _Ret)
    {
        pb((std._Mutex*)((nint)_Ret + 4));
    }

    /// <summary>
    /// Largest usable length: the ns value minus one, with a floor of 1. Because ns always returns
    /// uint.MaxValue, the result is 4294967294 in practice.
    /// </summary>
    unsafe public static uint nn(std.b* _Ret)
    {
        uint _Ret1 = ns((std.y*)_Ret);
        int _Ret2;
        if (_Ret1 <= 1)
        {
            _Ret2 = 1;
        }
        else
        {
            _Ret2 = (int)_Ret1 - 1;
        }

        return (uint)_Ret2;
    }

    /// <summary>
    /// Same limit as nn, for the std.aa string type.
    /// </summary>
    unsafe public static uint np(std.aa* _Ret)
    {
        uint _Ret1 = ns((std.y*)_Ret);
        int _Ret2;
        if (_Ret1 <= 1)
        {
            _Ret2 = 1;
        }
        else
        {
            _Ret2 = (int)_Ret1 - 1;
        }

        return (uint)_Ret2;
    }

    /// <summary>
    /// Obtains _Count bytes through nw, ignoring the allocator object and the hint argument.
    /// </summary>
    unsafe public static sbyte* nr(std.y* _Ret, uint _Count, void* __unnamed001)
    {
        sbyte* _Ret1 = nw(_Count, null);

        return _Ret1;
    }

    /// <summary>
    /// Always yields uint.MaxValue, since that value is greater than 0. The 1u branch never runs
    /// with the constant as written.
    /// </summary>
    unsafe public static uint ns(std.y* _Ret)
    {
        uint _Right = uint.MaxValue;
        uint _Ret1;
        if (0u < _Right)
        {
            _Ret1 = _Right;
        }
        else
        {
            _Ret1 = 1u;
        }

        return _Ret1;
    }

    /// <summary>
    /// Guards against null before calling free, so passing a null buffer is harmless.
    /// </summary>
    unsafe public static void nv(void* _Ptr)
    {
        if (_Ptr != null)
        {
            free(_Ptr);
        }
    }

    /// <summary>
    /// Requests _Count bytes from the native new and returns them as a character pointer. The
    /// second argument is unused.
    /// </summary>
    unsafe public static sbyte* nw(uint _Count, sbyte* __unnamed001)
    {
        void* _Ret = @new(_Count);

        return (sbyte*)_Ret;
    }

    /// <summary>
    /// Returns the single character stored at offset 48 of the stream object.
    /// </summary>
    unsafe public static sbyte nx(std.ab* _Ret)
    {
        sbyte _Ret1 = *(sbyte*)((nint)_Ret + 48);

        return _Ret1;
    }

    /// <summary>
    /// The constructor's outcome is reported through resultat, set from od for the given window.
    /// The caller must check that flag, because the constructor itself always returns the object.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static music* nz(music* _Ret, HWND__* handle_fenetre, bool* resultat)
    {
        *resultat = od(_Ret, handle_fenetre);

        return _Ret;
    }

    /// <summary>
    /// Copies the path into the first bytes of the music object. The flags passed to PlaySoundA are
    /// read from offset 256. So the path plus its terminator must fit in 256 bytes, or the copy
    /// runs into that flags field.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    unsafe public static music* nz(music* _Ret, sbyte* _chemin)
    {
        strcpy((sbyte*)_Ret, _chemin);

        return _Ret;
    }

    /// <summary>
    /// Destructor with no work to do: the path and the flags are stored inline and nothing else is
    /// held.
    /// </summary>
    unsafe public static void oa(music* _Ret)
    {
    }

    /// <summary>
    /// Plays the stored path using the flags from offset 256. The module handle is passed through
    /// for flags that look the sound up as a resource.
    /// </summary>
    unsafe public static void ob(music* _Ret, HINSTANCE__* hInstance)
    {
        PlaySoundA((sbyte*)_Ret, hInstance, *(uint*)((nint)_Ret + 256));
    }

    /// <summary>
    /// Passing null as the sound name stops any sound started through ob. The same flags field is
    /// used.
    /// </summary>
    unsafe public static void oc(music* _Ret, HINSTANCE__* hInstance)
    {
        PlaySoundA(null, hInstance, *(uint*)((nint)_Ret + 256));
    }

    /// <summary>
    /// Stores the pointer returned by ov(12u) in the global IP.
    /// </summary>
    unsafe public static void oe()
    {
        IP = (sbyte*)ov(12u);
    }

    /// <summary>
    /// Stores the pointer returned by ov(1u) in name. oi, oj and ok follow the same pattern for
    /// nom, prenom and mail.
    /// </summary>
    unsafe public static void oh()
    {
        name = (sbyte*)ov(1u);
    }

    unsafe public static void oi()
    {
        nom = (sbyte*)ov(1u);
    }

    unsafe public static void oj()
    {
        prenom = (sbyte*)ov(1u);
    }

    unsafe public static void ok()
    {
        mail = (sbyte*)ov(1u);
    }

    /// <summary>
    /// Creates the shared font with height and width 0, escapement 1, normal weight 400 and no face
    /// name, then stores the handle in the global font. The pitch-and-family argument 16 is the
    /// last value before the face name.
    /// </summary>
    unsafe public static void ol()
    {
        font = CreateFontA(0, 0, 1, 0, 400, 0u, 0u, 0u, 1u, 0u, 0u, 4u, 16u, null);
    }

    /// <summary>
    /// Deleting-destructor pattern for Serveur. la always runs, and the object itself is passed to
    /// delete only when bit 0 of _Where is set.
    /// </summary>
    unsafe public static void* om(Serveur* _Ret, uint _Where)
    {
        la(_Ret);
        if ((_Where & 1) != 0)
        {
            delete(_Ret);
        }
        Serveur* _Ret1 = _Ret;

        return _Ret1;
    }

    /// <summary>
    /// Deleting-destructor pattern for Conexion: lp always runs, and delete is applied only when
    /// bit 0 of _Where is set.
    /// </summary>
    unsafe public static void* oo(Conexion* _Ret, uint _Where)
    {
        lp(_Ret);
        if ((_Where & 1) != 0)
        {
            delete(_Ret);
        }
        Conexion* _Ret1 = _Ret;

        return _Ret1;
    }

    /// <summary>
    /// Dialog procedure that fills control 1012 with the list of client names when the command with
    /// id 1010 arrives. Every other message, and every other command id, returns 0 without any
    /// action.
    /// </summary>
    unsafe public static int ListeClients(HWND__* hDialogBox, uint message, uint wParam, int lParam)
    {
        bool _Ret1 = true;
        // 273 is WM_COMMAND, the only message this dialog reacts to.
        if (273 != message)
        {
            return 0;
        }

        // The low 16 bits of wParam hold the control or command id. A wParam of 0x000103F2 gives
        // 1010 and passes this test.
        if (1010 != (wParam & 65535u))
        {
            return 0;
        }

        // When connecter is set, the names come from noms_client using the int at the start of
        // chat and the bytes from offset 4 of chat. Otherwise the local PORT and the address from
        // GetAdresseIP are used.
        if (connecter == _Ret1)
        {
            SetDlgItemTextA(hDialogBox, 1012, noms_client(*(int*)chat, (sbyte*)((nint)chat + 4)));
        }
        else
        {
            SetDlgItemTextA(hDialogBox, 1012, noms_client((int)PORT, GetAdresseIP()));
        }

        int _Ret;
        _Ret = 0;

        return _Ret;
    }

    /// <summary>
    /// Dialog procedure that reads the command id from the low word of wParam for WM_COMMAND (273).
    /// It returns 0 for every message, so no command is reported as handled.
    /// </summary>
    unsafe public static int ListeSmileys(HWND__* hDialogBox, uint message, uint wParam, int lParam)
    {
        if (273 != message)
        {
            return 0;
        }

        int _Ret3;
        _Ret3 = (ushort)(wParam & 65535u);

        int _Ret1;
        _Ret1 = 0;

        return _Ret1;
    }

    /// <summary>
    /// Dialog procedure for a simple information box. WM_CLOSE (16) closes it with result 0. For
    /// WM_COMMAND (273) the id is read from the low word of wParam, but the dialog stays open. The
    /// return value is 0 in every case, including the close.
    /// </summary>
    unsafe public static int A_propos(HWND__* hDialogBox, uint message, uint wParam, int lParam)
    {
        uint _State2 = message;
        switch (_State2)
        {
            case 16:
            EndDialog(hDialogBox, 0);
            break;
            case 273:
            int _Ret3 = (int)(wParam & 65535u);
            break;
        }
        int _Ret = 0;
        return _Ret;
    }
}
