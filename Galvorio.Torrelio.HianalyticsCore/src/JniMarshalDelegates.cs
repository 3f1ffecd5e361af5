using System;

/// <summary>
/// The forms of the native callbacks through which Java calls this assembly's bound methods (as Galvorio.Torrelio.HianalyticsFramework has
/// its own): arguments after env and instance (L object handle, Z bool), then the result (V void, L handle).
/// </summary>
internal delegate IntPtr _JniMarshal_PP_L(IntPtr jnienv, IntPtr klass);
internal delegate void _JniMarshal_PPL_V(IntPtr jnienv, IntPtr klass, IntPtr p0);
internal delegate void _JniMarshal_PPLLZ_V(IntPtr jnienv, IntPtr klass, IntPtr p0, IntPtr p1, bool p2);
