using System;

namespace Ralmetra.Reader.ControlFlow
{
    /// <summary>
    /// Key for the handler table. Equals treats Any as matching every type, but the hash differs
    /// per type, so an Any match works only when the hashes also collide.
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
            if (this.Type == d.Type && this.Scope == d.Scope || (Type == EventType.Any || d.Type == EventType.Any)) return true;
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
