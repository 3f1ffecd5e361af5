using System;

namespace Ralmetra.Reader.ControlFlow
{
    /// <summary>
    /// Key for the handler table. A handler for Any is stored under every type's key, so Equals
    /// and the hash take Type and Scope as they are.
    /// </summary>
    class EventTypeDescriptor
    {
        internal EventType Type { get; set; }
        internal EventScope Scope { get; set; }
        /// <summary>
        /// Left out of both Equals and GetHashCode.
        /// </summary>
        internal string ChainName { get; set; }

        public override bool Equals(object obj)
        {
            EventTypeDescriptor d = obj as EventTypeDescriptor;
            if (d == null) return false;
            if (this.Type == d.Type && this.Scope == d.Scope) return true;
            return false;
        }

        public override int GetHashCode()
        {
            // Type is shifted into the upper 16 bits and Scope added, for example Type 2 and Scope
            // 3 give 131075.
            short act = (short)this.Type;
            short dsc = (short)this.Scope;
            return (act << 16) + dsc;
        }
    }
}
