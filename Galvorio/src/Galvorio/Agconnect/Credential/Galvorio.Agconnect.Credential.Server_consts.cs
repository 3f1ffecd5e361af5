/*
 * Keeps the older ServerConsts name as an error-level obsolete type, so any use fails to compile.
 */
using System;
using Android.Runtime;

namespace Galvorio.Agconnect.Credential {
	[Register ("com/galvorio/agconnect/credential/Server", DoNotGenerateAcw=true)]
    [global::System.Obsolete ("Use the 'Server' type. This type will be removed in a future release.", true)]
    public abstract class ServerConsts : Server {

        private ServerConsts () : base () {}
    }
}
