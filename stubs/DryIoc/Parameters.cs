// Stands in for DryIoc's Parameters (custom values for constructor parameters).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    /// <summary>
    /// Custom values for constructor parameters, picked by the parameter's name or by a type the
    /// parameter accepts; the first that fits wins.
    /// </summary>
    public sealed class Parameters
    {
        private readonly IReadOnlyList<(string Name, Type Type, object Value)> _values;

        private Parameters(IReadOnlyList<(string, Type, object)> values)
        {
            _values = values;
        }

        public static Parameters Of { get; } = new Parameters(Array.Empty<(string, Type, object)>());

        public Parameters Type(Type parameterType, object value) => new Parameters(_values.Append((null, parameterType, value)).ToList());

        public Parameters Name(string parameterName, object value) => new Parameters(_values.Append((parameterName, null, value)).ToList());

        internal int Count => _values.Count;

        /// <summary>The values given by type (null when there are none): a resolve's runtime values that reach its dependencies.</summary>
        internal Parameters Typed()
        {
            var typed = _values.Where(v => v.Name == null).ToList();
            return typed.Count == 0 ? null : new Parameters(typed);
        }

        internal bool TryGet(ParameterInfo parameter, out object value)
        {
            foreach (var v in _values)
            {
                if (v.Name != null ? v.Name == parameter.Name : parameter.ParameterType.IsAssignableFrom(v.Type))
                {
                    value = v.Value;
                    return true;
                }
            }

            value = null;
            return false;
        }
    }
}
