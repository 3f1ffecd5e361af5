/*
 * Uses reflection to check that a type's public constructors and declared public instance methods
 * throw ArgumentNullException for each null argument. For every parameter that can hold null, it
 * builds an argument list of default values, sets only that one to null, invokes the member and
 * asserts. Arguments come from a factory dictionary keyed by type, then from Moq mocks for
 * interfaces and abstract types, default values for structs, empty arrays, or parameterless
 * constructors. Method checks run on an instance built from a public constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Moq;
using NUnit.Framework;
using NUnit.Framework.Constraints;
using Optional;

namespace Ralmetra.Mobile.Tests.Utils {
    public static class NullGuardUtils {
        /// <summary>
        /// Built-in argument values keyed by exact parameter type; a caller entry for the same type
        /// replaces them.
        /// </summary>
        public static readonly IReadOnlyDictionary<Type, Func<object>> DefaultParametersFactory = new Dictionary<Type, Func<object>> {
            { typeof(string), () => "test string" },
        };

        public static void AssertNullGuardOnAllConstructors(Type type) {
            if (type == null) throw new ArgumentNullException(nameof(type));

            // An empty caller factory leaves only the built-in defaults, so string parameters get
            // "test string".
            AssertNullGuardOnAllConstructors(type, new Dictionary<Type, Func<object>>());
        }

        public static void AssertNullGuardOnAllConstructors(Type type, IReadOnlyDictionary<Type, Func<object>> factory) {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (factory == null) throw new ArgumentNullException(nameof(factory));

            IReadOnlyDictionary<Type, Func<object>> nullGuardDictionary = MergeFactories(factory);
            IEnumerable<ConstructorInfo> constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance);
            foreach (ConstructorInfo constructorInfo in constructors) {
                Console.WriteLine($"testing constructor: {constructorInfo.Name} in type {type.Name} for null guard");
                // Argument values are built once per constructor, so every null case reuses the
                // same mocks and objects.
                List<(ParameterInfo,object)> parameters = PrepareMethodParameters(constructorInfo, nullGuardDictionary).ToList();
                for (var index = 0; index < parameters.Count; index++) {
                    ParameterInfo parameterInfo = parameters[index].Item1;
                    Type parameterInfoType = parameterInfo.ParameterType;
                    // Non-nullable value types can't be null and are skipped; Nullable<T>
                    // parameters such as int? are still tested.
                    if (parameterInfoType.IsValueType && Nullable.GetUnderlyingType(parameterInfoType) == null) {
                        continue;
                    }

                    // A fresh list on each pass keeps the previous parameter's null from carrying
                    // over; mocks are unwrapped to their Object here.
                    List<object> parameterValues = DefaultParameterValues(parameters).ToList();
                    parameterValues[index] = null;

                    Console.WriteLine("testing parameter: " + parameterInfo.Name + " for null guard");
                    // ConstructorInfo.Invoke wraps any exception thrown by the constructor in
                    // TargetInvocationException, hence the InnerException check.
                    Assert.That(() => constructorInfo.Invoke(parameterValues.ToArray()),
                        Throws.TargetInvocationException.With.InnerException.TypeOf<ArgumentNullException>());
                }
            }
        }

        /// <summary>
        /// Copies the defaults, then adds or overwrites each caller entry; neither input is
        /// changed.
        /// </summary>
        private static IReadOnlyDictionary<Type, Func<object>> MergeFactories(IReadOnlyDictionary<Type, Func<object>> factory) {
            var nullGuardDictionary = new Dictionary<Type, Func<object>>(DefaultParametersFactory);
            foreach (KeyValuePair<Type, Func<object>> entry in factory) {
                nullGuardDictionary[entry.Key] = entry.Value;
            }

            return nullGuardDictionary;
        }

        public static void AssertNullGuardOnAllPublicMethods(Type type) {
            if (type == null) throw new ArgumentNullException(nameof(type));

            // The same defaults serve both the method arguments and the constructor that builds
            // the instance.
            AssertNullGuardOnAllPublicMethods(type, DefaultParametersFactory, DefaultParametersFactory);
        }

        public static void AssertNullGuardOnAllPublicMethods(Type type, IReadOnlyDictionary<Type, Func<object>> methodParametersFactory, IReadOnlyDictionary<Type, Func<object>> constructorParametersFactory) {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (methodParametersFactory == null) throw new ArgumentNullException(nameof(methodParametersFactory));
            if (constructorParametersFactory == null) throw new ArgumentNullException(nameof(constructorParametersFactory));

            // Property accessors count as public instance methods, so reference-typed setters such
            // as set_Name are checked too; inherited members are not.
            IEnumerable<MethodInfo> methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            methods.ForEach(method => {
                Console.WriteLine($"testing method: {method.Name} in type {type.Name} for null guard");

                var nullGuardDictionary = new Dictionary<Type, Func<object>>(DefaultParametersFactory);
                foreach (KeyValuePair<Type, Func<object>> entry in methodParametersFactory) {
                    nullGuardDictionary[entry.Key] = entry.Value;
                }

                // A new instance per method keeps state changed by one method's calls out of the
                // next method's checks.
                object instance = CreateDefaultInstance(type, constructorParametersFactory);
                List<(ParameterInfo parameter,object value)> parameters = PrepareMethodParameters(method, nullGuardDictionary).ToList();
                for (var index = 0; index < parameters.Count; index++) {
                    ParameterInfo parameterInfo = parameters[index].parameter;
                    Type parameterInfoType = parameterInfo.ParameterType;
                    if (parameterInfoType.IsValueType && Nullable.GetUnderlyingType(parameterInfoType) == null) {
                        continue;
                    }
                    
                    List<object> parameterValues = DefaultParameterValues(parameters).ToList();
                    parameterValues[index] = null;

                    Console.WriteLine("testing parameter: " + parameterInfo.Name + " for null guard");
                    // A method returning a Task may throw inside the task; awaiting it with
                    // GetResult rethrows the ArgumentNullException unwrapped. A synchronous throw
                    // is unwrapped from TargetInvocationException. Other methods take the other branch.
                    if (typeof(Task).IsAssignableFrom(method.ReturnType))  {
                        Assert.That(() => {
                            object result;
                            try {
                                result = method.Invoke(instance, parameterValues.ToArray());
                            } catch (TargetInvocationException e) {
                                throw e.InnerException;
                            }
                            // A null result, or a task that completes without throwing, leaves
                            // nothing thrown, so the assertion fails.
                            if (result is Task t) {
                                t.GetAwaiter().GetResult();
                            }
                        }, Throws.ArgumentNullException);
                    } else {
                        Assert.That(() => method.Invoke(instance, parameterValues.ToArray()),
                            Throws.TargetInvocationException.With.InnerException.TypeOf<ArgumentNullException>());
                    }
                }
            });
        }

        /// <summary>
        /// Uses constructorParametersFactory as given, without the built-in defaults; a type with
        /// no public constructor makes First throw InvalidOperationException.
        /// </summary>
        private static object CreateDefaultInstance(Type type, IReadOnlyDictionary<Type, Func<object>> constructorParametersFactory) {
            IEnumerable<object> args = DefaultParameterValues(
                PrepareMethodParameters(type.GetConstructors().First(x => x.IsPublic), constructorParametersFactory));
            return Activator.CreateInstance(type, args.ToArray());
        }

        /// <summary>
        /// The exact parameter type is looked up in the factory first, so an entry overrides every
        /// fallback; each factory delegate runs once per parameter.
        /// </summary>
        private static IEnumerable<(ParameterInfo parameter,object value)> PrepareMethodParameters(MethodBase methodInfo, IReadOnlyDictionary<Type, Func<object>> factory) {
            var parameters = new List<(ParameterInfo,object)>();
            foreach (ParameterInfo parameterInfo in methodInfo.GetParameters()) {
                Type parameterType = parameterInfo.ParameterType;
                if (factory.ContainsKey(parameterType)) {
                    parameters.Add((parameterInfo, factory[parameterType]()));
                } else if (parameterType.IsInterface || parameterType.IsAbstract) {
                    // The Mock itself is stored; DefaultParameterValues later swaps it for
                    // mock.Object.
                    var mock = (Mock)Activator.CreateInstance(typeof(Mock<>).MakeGenericType(parameterType));
                    parameters.Add((parameterInfo, mock));
                } else if (parameterType.IsValueType) {
                    // For Nullable<T> this gives a default T rather than null, so int? gets 0;
                    // other structs such as bool get their default, false.
                    Nullable.GetUnderlyingType(parameterType).SomeNotNull().Match(
                        underlyingType => parameters.Add((parameterInfo, Activator.CreateInstance(underlyingType))),
                        () => parameters.Add((parameterInfo, Activator.CreateInstance(parameterType))));
                } else if (parameterType.IsArray) {
                    // Arrays get a zero-length array of their element type.
                    parameters.Add((parameterInfo, Array.CreateInstance(parameterType.GetElementType(), 0)));
                } else {
                    // Needs a public parameterless constructor, otherwise Activator.CreateInstance
                    // throws MissingMethodException; string lands here when the factory has no
                    // entry for it.
                    parameters.Add((parameterInfo, Activator.CreateInstance(parameterType)));
                }
            }

            return parameters;
        }

        /// <summary>
        /// Keeps parameter order, passing non-mock values through unchanged.
        /// </summary>
        private static IEnumerable<object> DefaultParameterValues(IEnumerable<(ParameterInfo,object)> parameters) => parameters.Select(p => p.Item2 is Mock mock ? mock.Object : p.Item2);
    }
}
