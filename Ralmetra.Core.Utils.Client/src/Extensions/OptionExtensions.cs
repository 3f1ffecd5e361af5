using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    /// <summary>
    ///     Extension methods for the <see cref="Option{T}" /> type.
    /// </summary>
    public static class OptionExtensions
    {
        /// <summary>
        ///     Invokes action if <see cref="Option{T, TE}" /> value is some. <see cref="Option{T}.HasValue" />
        /// </summary>
        /// <exception cref="System.ArgumentNullException"><paramref name="action" /> is <see langword="null" />.</exception>
        /// <typeparam name="T">Type of value that option contains.</typeparam>
        /// <typeparam name="T1">Type of value to pass to <paramref name="action" />.</typeparam>
        /// <param name="option">Option of type <typeparamref name="T" />.</param>
        /// <param name="value">Value of type <typeparamref name="T1" />.</param>
        /// <param name="action"><see cref="Action{T, T1}" /> to invoke.</param>
        public static void MatchSome<T, T1>(this Option<T> option, T1 value, Action<T, T1> action)
        {
            // The argument is validated before the option's state is checked, so misuse is caught
            // even when the option is None.
            if (action is null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // None is a silent no-op. The action is still validated above, so a null action throws
            // even when the option is empty.
            if (!option.HasValue)
            {
                return;
            }

            action(option.ValueOrFailure(), value);
        }

        /// <summary>
        ///     Invokes action if <see cref="Option{T, TE}" /> value is some. <see cref="Option{T}.HasValue" />
        /// </summary>
        /// <exception cref="System.ArgumentNullException"><paramref name="action" /> is <see langword="null" />.</exception>
        /// <typeparam name="T">Type of value an option contains.</typeparam>
        /// <typeparam name="T1">Type of value to pass as first parameter of type <paramref name="action" />.</typeparam>
        /// <typeparam name="T2">Type of value to pass as second parameter of type <paramref name="action" />.</typeparam>
        /// <param name="option">Option of type <typeparamref name="T" />.</param>
        /// <param name="firstValue">Value of type <typeparamref name="T1" />.</param>
        /// <param name="secondValue">Value of type <typeparamref name="T2" />.</param>
        /// <param name="action"><see cref="Action{T, T1, T2}" /> to invoke.</param>
        public static void MatchSome<T, T1, T2>(this Option<T> option, T1 firstValue, T2 secondValue,
            Action<T, T1, T2> action)
        {
            if (action is null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // None is a silent no-op. The null check above still runs first, whatever state the
            // option is in.
            if (!option.HasValue)
            {
                return;
            }

            action(option.ValueOrFailure(), firstValue, secondValue);
        }

        /// <summary>
        ///     Invokes action if <see cref="Option{T, TE}" /> value is some. <see cref="Option{T}.HasValue" />
        ///     Otherwise invokes some default value
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        ///     <paramref name="mapping" />,
        ///     <paramref name="defaultValue" /> is <see langword="null" />.
        /// </exception>
        /// <typeparam name="TIn">Type of value the option contains.</typeparam>
        /// <typeparam name="T">Type of value <paramref name="mapping" /> function return if option has value</typeparam>
        /// <typeparam name="TE">Erorr type</typeparam>
        /// <param name="option">Option of type <typeparamref name="TIn" />.</param>
        /// <param name="mapping">Mapping function that returns <see cref="Option{T,TE}"></see>.</param>
        /// <param name="defaultValue">Function that returns <see cref="Option{T,TE}"></see>.</param>
        public static Option<T, TE> MatchSome<TIn, T, TE>(this Option<TIn> option,
            Func<TIn, Option<T, TE>> mapping, Func<Option<T, TE>> defaultValue)
        {
            // Both delegates are checked eagerly, even though only one of them will run.
            if (mapping is null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            if (defaultValue is null)
            {
                throw new ArgumentNullException(nameof(defaultValue));
            }

            // Only one of the two functions is invoked. The default is lazy, so its cost is paid
            // only when the option is None.
            return option.HasValue
                ? mapping(option.ValueOrFailure())
                : defaultValue();
        }


        /// <summary>
        ///     Returns option's error if the value is <see cref="Option.None{T,TE}()" />;
        ///     otherwise <see cref="Option.None{T}()" />.
        /// </summary>
        /// <typeparam name="T">The option's value type.</typeparam>
        /// <typeparam name="TE">The option's error type.</typeparam>
        /// <param name="option">The option.</param>
        public static Option<TE> GetError<T, TE>(this Option<T, TE> option)
        {
            // The roles are swapped here: a success value becomes None and an error value becomes
            // Some, so callers can test for an error through HasValue.
            return option.Match(
                _ => Option.None<TE>(),
                Option.Some);
        }

        /// <summary>
        ///     Indicates whether the <see cref="Option{T,TE}" /> is an error.
        /// </summary>
        /// <typeparam name="T">Some value type.</typeparam>
        /// <typeparam name="TE">Option error type.</typeparam>
        /// <param name="option">Option to check whether it's value of type <typeparamref name="TE" />.</param>
        public static bool HasError<T, TE>(this Option<T, TE> option) => option.GetError().HasValue;

        /// <summary>
        ///     Invokes action if <see cref="Option{T, TE}" /> value is some or none. <see cref="Option{T}.HasValue" />
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        ///     <paramref name="some" />,
        ///     <paramref name="none" /> is <see langword="null" />.
        /// </exception>
        /// <typeparam name="T">Type of value of option's some state.</typeparam>
        /// <typeparam name="TE">Type of value of option's none state.</typeparam>
        /// <typeparam name="TR">Type of value to return.</typeparam>
        /// <param name="option">Option of type <typeparamref name="T" />.</param>
        /// <param name="some">Func to invoke when option has value.</param>
        /// <param name="none">Func to invoke when option has error value.</param>
        public static async Task<Option<TR, TE>> MatchAsync<T, TE, TR>(this Option<T, TE> option,
            Func<T, Task<Option<TR, TE>>> some, Func<TE, Option<TR, TE>> none)
        {
            // The check happens before the state is examined, so a null delegate throws regardless
            // of which branch would run.
            if (some is null)
            {
                throw new ArgumentNullException(nameof(some));
            }

            if (none is null)
            {
                throw new ArgumentNullException(nameof(none));
            }

            // The error is read only in the None branch, where GetError is known to hold a value,
            // so ValueOrFailure cannot throw there.
            return option.HasValue
                ? await some(option.ValueOrFailure()).ConfigureAwait(false)
                : none(option.GetError().ValueOrFailure());
        }

        /// <summary>
        ///     Invokes action if <see cref="Option{T, TE}" /> value is some or none. <see cref="Option{T}.HasValue" />
        /// </summary>
        /// <typeparam name="T">Type of value of option's some state.</typeparam>
        /// <typeparam name="TR">Type of value to return.</typeparam>
        /// <param name="option">Option of type <typeparamref name="T" />.</param>
        /// <param name="some">Func to invoke when option has value.</param>
        /// <param name="none">Func to invoke when option has error value.</param>
        public static async Task<TR> MatchAsync<T, TR>(
            this Option<T> option,
            Func<T, TR> some, Func<Task<TR>> none)
        {
            // Only the None branch awaits. With a value, the synchronous function's result is
            // wrapped in an already completed task.
            return option.HasValue
                ? some(option.ValueOrFailure())
                : await none();
        }

        /// <summary>
        ///     Invokes action if <see cref="Option{T, TE}" /> value is some or none. <see cref="Option{T}.HasValue" />
        /// </summary>
        /// <typeparam name="T">Type of value of option's some state.</typeparam>
        /// <typeparam name="TR">Type of value to return.</typeparam>
        /// <param name="option">Option of type <typeparamref name="T" />.</param>
        /// <param name="some">Func to invoke when option has value.</param>
        /// <param name="none">Func to invoke when option has error value.</param>
        public static async Task<TR> MatchAsync<T, TR>(
            this Option<T> option,
            Func<T, Task<TR>> some, Func<TR> none)
        {
            // Only the Some branch awaits. With no value, the synchronous fallback's result is
            // returned directly.
            return option.HasValue
                ? await some(option.ValueOrFailure())
                : none();
        }

        /// <summary>
        ///     Invokes action if <see cref="Option{T, TE}" /> value is some or none. <see cref="Option{T}.HasValue" />
        /// </summary>
        /// <typeparam name="T">Type of value of option's some state.</typeparam>
        /// <typeparam name="TR">Type of value to return.</typeparam>
        /// <param name="option">Option of type <typeparamref name="T" />.</param>
        /// <param name="some">Func to invoke when option has value.</param>
        /// <param name="none">Func to invoke when option has error value.</param>
        public static async Task<TR> MatchAsync<T, TR>(
            this Option<T> option,
            Func<T, Task<TR>> some, Func<Task<TR>> none)
        {
            return option.HasValue
                ? await some(option.ValueOrFailure())
                : await none();
        }

        /// <summary>
        ///     Invokes action if <see cref="Option{T, TE}" /> value is some or none. <see cref="Option{T}.HasValue" />
        /// </summary>
        /// <typeparam name="T">Type of value of option's some state.</typeparam>
        /// <param name="option">Option of type <typeparamref name="T" />.</param>
        /// <param name="some">Func to invoke when option has value.</param>
        /// <param name="none">Func to invoke when option has error value.</param>
        public static async Task MatchAsync<T>(this Option<T> option,
            Action<T> some, Func<Task> none)
        {
            // The Some action runs synchronously and the method returns without awaiting anything.
            if (option.HasValue)
            {
                some(option.ValueOrFailure());
                return;
            }

            await none();
        }

        /// <summary>
        ///     Invokes action if <see cref="Option{T, TE}" /> value is some or none. <see cref="Option{T}.HasValue" />
        /// </summary>
        /// <typeparam name="T">Type of value of option's some state.</typeparam>
        /// <typeparam name="TR">Type of value to return.</typeparam>
        /// <param name="option">Option of type <typeparamref name="T" />.</param>
        /// <param name="some">Func to invoke when option has value.</param>
        public static async Task<Option<TR>> MapAsync<T, TR>(this Option<T> option,
            Func<T, Task<Option<TR>>> some)
        {
            // Unlike Map, the function already returns an option, so its result is returned as is
            // and the nesting is flattened. For example, Some(3) with a function returning None
            // gives None.
            if (option.HasValue)
            {
                return await some(option.ValueOrFailure());
            }

            return Option.None<TR>();
        }

        /// <summary>
        ///     Invokes action if <see cref="Option{T, TE}" /> value is some or none. <see cref="Option{T}.HasValue" />
        /// </summary>
        /// <typeparam name="T">Type of value of option's some state.</typeparam>
        /// <param name="option">Option of type <typeparamref name="T" />.</param>
        /// <param name="some">Func to invoke when option has value.</param>
        /// <param name="none">Func to invoke when option has error value.</param>
        public static async Task MatchAsync<T>(this Option<T> option,
            Func<T, Task> some, Action none)
        {
            // Only the Some branch awaits. The None action runs synchronously.
            if (option.HasValue)
            {
                await some(option.ValueOrFailure());
                return;
            }

            none();
        }

        /// <summary>
        ///     Invokes action if <see cref="Option{T, TE}" /> value not some.
        ///     <see cref="Option{T}.HasValue" />
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        ///     <paramref name="none" /> is <see langword="null" />.
        /// </exception>
        /// <typeparam name="T">Type of value of option's some state.</typeparam>
        /// <param name="option">Option of type <typeparamref name="T" />.</param>
        /// <param name="none">Func to invoke when option has error value.</param>
        public static async Task MatchNoneAsync<T>(this Option<T> option,
            Func<Task> none)
        {
            if (none is null)
            {
                throw new ArgumentNullException(nameof(none));
            }

            // A present value is a silent no-op, and the task completes without invoking anything.
            if (option.HasValue)
            {
                return;
            }

            await none();
        }

        /// <summary>
        ///     Invokes action if <see cref="Option{T, TE}" /> value is some.
        ///     <see cref="Option{T}.HasValue" />
        /// </summary>
        /// <typeparam name="T">Type of value of option's some state.</typeparam>
        /// <param name="option">Option of type <typeparamref name="T" />.</param>
        /// <param name="some">Func to invoke when option has value.</param>
        public static async Task MatchSomeAsync<T>(
            this Option<T> option,
            Func<T, Task> some)
        {
            // With no value nothing is awaited, and the returned task completes without doing any
            // work.
            if (option.HasValue)
            {
                await some(option.ValueOrFailure());
            }
        }

        /// <summary>
        ///     If <see cref="Option{T}.HasValue" />, calls <see cref="IDisposable" />
        ///     if underlying type implements this interface.
        /// </summary>
        /// <param name="option">The option.</param>
        public static void Using<T>(this Option<T> option, Action<T> action)
            where T : IDisposable
        {
            // With no value, neither the action nor Dispose runs.
            option.MatchSome(op =>
            {
                // The using block disposes the value after the action returns, and also when it
                // throws, so the caller gives up ownership of the value.
                using (op)
                {
                    action(op);
                }
            });
        }

        /// <summary>
        ///     If <see cref="Option{T}.HasValue" />, calls <see cref="IDisposable.Dispose" />
        ///     if underlying type implements this interface.
        /// </summary>
        /// <param name="option">The option.</param>
        public static void Dispose<T>(this Option<T> option)
            where T : IDisposable
        {
            // Only a present value is disposed. None does nothing and never throws.
            option.MatchSome(op => op.Dispose());
        }

        /// <summary>
        ///     If <see cref="Option{T,TE}.HasValue" />, calls <see cref="IDisposable.Dispose" />
        ///     if underlying type implements this interface.
        /// </summary>
        /// <param name="option">The option.</param>
        public static void Dispose<T, TE>(this Option<T, TE> option)
            where T : IDisposable
        {
            // Only a success value is disposed. An error value is left alone, even when it is
            // disposable.
            option.MatchSome(op => op.Dispose());
        }

        /// <summary>
        ///     Merges the current and provided option into one.
        /// </summary>
        /// <typeparam name="T">Some value type.</typeparam>
        /// <typeparam name="TR">Provided option's some value type.</typeparam>
        /// <param name="option">Current option.</param>
        /// <param name="mapping">Func to invoke when value is some.</param>
        public static Option<(T, TR)> Merge<T, TR>(this Option<T> option,
            Func<T, Option<TR>> mapping)
        {
            if (mapping is null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            // The mapping runs only when the first option has a value. The pair is Some only when
            // both options have values. For example, Some(2) mapped to Some("a") gives Some((2,
            // "a")).
            return option.Match(input =>
            {
                var mapResult = mapping(input);
                return mapResult.Match(
                    result => Option.Some((input, result)),
                    Option.None<(T, TR)>);
            }, Option.None<(T, TR)>);
        }

        /// <summary>
        ///     Merges the current and provided option into one.
        /// </summary>
        /// <typeparam name="T1">First option's some value type.</typeparam>
        /// <typeparam name="T2">Second option's some value type.</typeparam>
        /// <param name="option1">Current option.</param>
        /// <param name="option2">Second option.</param>
        public static Option<(T1, T2)> Merge<T1, T2>(this Option<T1> option1,
            Option<T2> option2)
        {
            // The result is Some only when both options are Some. Any None yields None.
            return option1.Match(o1 => option2.Match(
                    o2 => Option.Some((o1, o2)),
                    Option.None<(T1, T2)>),
                Option.None<(T1, T2)>);
        }

        /// <summary>
        ///     Merges the current and provided option into one.
        /// </summary>
        /// <typeparam name="T1">First option's some value type.</typeparam>
        /// <typeparam name="T2">Second option's some value type.</typeparam>
        /// <typeparam name="T3">Third option's some value type.</typeparam>
        /// <param name="option1">First option.</param>
        /// <param name="option2">Second option.</param>
        /// <param name="option3">Third option.</param>
        public static Option<(T1, T2, T3)> Merge<T1, T2, T3>(
            this Option<T1> option1,
            Option<T2> option2, Option<T3> option3)
        {
            // Nesting is evaluated left to right, and all three options must be Some for the tuple
            // to be produced.
            return option1.Match(o1 => option2.Match(o2 =>
                    option3.Match(o3 => Option.Some((o1, o2, o3)), Option.None<(T1, T2, T3)>),
                Option.None<(T1, T2, T3)>), Option.None<(T1, T2, T3)>);
        }

        /// <summary>
        ///     Merges the current and provided options into one.
        /// </summary>
        /// <typeparam name="T1">First option's some value type.</typeparam>
        /// <typeparam name="T2">Second option's some value type.</typeparam>
        /// <typeparam name="T3">Third option's some value type.</typeparam>
        /// <typeparam name="T4">Fourth option's some value type.</typeparam>
        /// <param name="option1">First option.</param>
        /// <param name="option2">Second option.</param>
        /// <param name="option3">Third option.</param>
        /// <param name="option4">Fourth option.</param>
        public static Option<(T1, T2, T3, T4)> Merge<T1, T2, T3, T4>(
            this Option<T1> option1,
            Option<T2> option2, Option<T3> option3, Option<T4> option4)
        {
            // All four options must be Some. The first None found, from left to right, makes the
            // result None.
            return option1.Match(o1 => option2.Match(o2 =>
                    option3.Match(o3 => option4.Match(o4 => Option.Some((o1, o2, o3, o4)),
                        Option.None<(T1, T2, T3, T4)>), Option.None<(T1, T2, T3, T4)>),
                Option.None<(T1, T2, T3, T4)>), Option.None<(T1, T2, T3, T4)>);
        }

        /// <summary>
        ///     Merges the current and provided options into one.
        /// </summary>
        /// <typeparam name="T1">First option's some value type.</typeparam>
        /// <typeparam name="T2">Second option's some value type.</typeparam>
        /// <typeparam name="T3">Third option's some value type.</typeparam>
        /// <typeparam name="T4">Fourth option's some value type.</typeparam>
        /// <typeparam name="T5">Fifth option's some value type.</typeparam>
        /// <param name="option1">First option.</param>
        /// <param name="option2">Second option.</param>
        /// <param name="option3">Third option.</param>
        /// <param name="option4">Fourth option.</param>
        /// <param name="option5">Fifth option.</param>
        public static Option<(T1, T2, T3, T4, T5)> Merge<T1, T2, T3, T4, T5>(
            this Option<T1> option1,
            Option<T2> option2, Option<T3> option3, Option<T4> option4, Option<T5> option5)
        {
            // All five options must be Some for the tuple to be built. Otherwise the result is
            // None.
            return option1.Match(o1 => option2.Match(o2 =>
                    option3.Match(o3 => option4.Match(o4 => option5.Match(o5 => Option.Some((o1, o2, o3, o4, o5)),
                            Option.None<(T1, T2, T3, T4, T5)>), Option.None<(T1, T2, T3, T4, T5)>),
                        Option.None<(T1, T2, T3, T4, T5)>), Option.None<(T1, T2, T3, T4, T5)>),
                Option.None<(T1, T2, T3, T4, T5)>);
        }

        /// <summary>
        ///     Merges the current and provided options into one.
        /// </summary>
        /// <typeparam name="T1">First option's some value type.</typeparam>
        /// <typeparam name="T2">Second option's some value type.</typeparam>
        /// <typeparam name="T3">Third option's some value type.</typeparam>
        /// <typeparam name="T4">Fourth option's some value type.</typeparam>
        /// <typeparam name="T5">Fifth option's some value type.</typeparam>
        /// <typeparam name="T6">Sixth option's some value type.</typeparam>
        /// <param name="option1">First option.</param>
        /// <param name="option2">Second option.</param>
        /// <param name="option3">Third option.</param>
        /// <param name="option4">Fourth option.</param>
        /// <param name="option5">Fifth option.</param>
        /// <param name="option6">Sixth option.</param>
        public static Option<(T1, T2, T3, T4, T5, T6)> Merge<T1, T2, T3, T4, T5, T6>(
            this Option<T1> option1,
            Option<T2> option2, Option<T3> option3, Option<T4> option4, Option<T5> option5, Option<T6> option6)
        {
            // All six options must be Some for the tuple to be built. Otherwise the result is
            // None.
            return option1.Match(o1 => option2.Match(o2 =>
                    option3.Match(o3 => option4.Match(o4 => option5.Match(o5 => option6.Match(o6 =>
                            Option.Some((o1, o2, o3, o4, o5, o6)), Option.None<(T1, T2, T3, T4, T5, T6)>),
                        Option.None<(T1, T2, T3, T4, T5, T6)>), Option.None<(T1, T2, T3, T4, T5, T6)>),
                    Option.None<(T1, T2, T3, T4, T5, T6)>), Option.None<(T1, T2, T3, T4, T5, T6)>),
                Option.None<(T1, T2, T3, T4, T5, T6)>);
        }

        /// <summary>
        ///     Merges the current and provided option into one.
        /// </summary>
        /// <typeparam name="T">Some value type.</typeparam>
        /// <typeparam name="TR">Provided option's some value type.</typeparam>
        /// <param name="option">Current option.</param>
        /// <param name="mapping">Func used to map option's value to another option with different type.</param>
        /// <param name="selection">Func to invoke when option's value is some.</param>
        /// <returns></returns>
        public static Option<(T, TR)> Merge<T, TR>(this Option<T> option,
            Func<T, Option<TR>> mapping, Func<T, TR, (T, TR)> selection)
        {
            if (mapping is null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            if (selection is null)
            {
                throw new ArgumentNullException(nameof(selection));
            }

            // The selector decides the contents of the pair, so the result does not have to be
            // (input, result). It runs only when both the input and the mapping result are
            // present.
            return option.Match(input =>
            {
                var mapResult = mapping(input);
                return mapResult.Match(
                    result => Option.Some(selection(input, result)),
                    Option.None<(T, TR)>);
            }, Option.None<(T, TR)>);
        }

        /// <summary>
        ///     Gets an option's value if it's <see cref="Option.Some{T}(T)" />
        ///     or throws a <see cref="Exception" /> if it's <see cref="Option.None{T}" />.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        ///     <paramref name="exceptionFactory" /> is <see langword="null" />.
        /// </exception>
        /// <typeparam name="T">The option's value type.</typeparam>
        /// <param name="option">The option.</param>
        /// <param name="exceptionFactory">A factory delegate to create an exception.</param>
        public static T ValueOrThrow<T>(this Option<T> option, Func<Exception> exceptionFactory)
        {
            if (exceptionFactory is null)
            {
                throw new ArgumentNullException(nameof(exceptionFactory));
            }

            // The factory is invoked only for None, so no exception object is created on the
            // success path.
            return option.Match(
                v => v,
                () => throw exceptionFactory());
        }

        /// <summary>
        ///     Applies 1 argument to the async function wrapped into an option.
        /// </summary>
        /// <typeparam name="T">Async function's parameter type.</typeparam>
        /// <typeparam name="TR">Async function's return type.</typeparam>
        /// <param name="optF">Async function wrapped into an option.</param>
        /// <param name="optT">Optional function's parameter.</param>
        public static Option<TR> Apply<T, TR>(this Option<Func<T, TR>> optF,
            Option<T> optT)
        {
            // The wrapped function is called only when both it and the argument are present. For
            // example, Some(x => x + 1) applied to Some(4) gives Some(5).
            return optF.Match(f => optT.Match(
                    t => Option.Some(f(t)),
                    () => Option.None<TR>()),
                () => Option.None<TR>());
        }

        /// <summary>
        ///     Applies the first argument to the two-parameter function wrapped into an option.
        /// </summary>
        /// <typeparam name="T1">Function's first parameter type.</typeparam>
        /// <typeparam name="T2">Function's second parameter type.</typeparam>
        /// <typeparam name="TR">Function's return type.</typeparam>
        /// <param name="this">Function wrapped into an option.</param>
        /// <param name="arg">Optional first parameter.</param>
        public static Option<Func<T2, TR>> Apply<T1, T2, TR>(this Option<Func<T1, T2, TR>> @this,
            Option<T1> arg)
        {
            // The two-parameter function is curried, so applying the first argument leaves a
            // one-parameter function wrapped in an option.
            return Apply(@this.Map(f => FuncExtensions.Curry(f)), arg);
        }

        /// <summary>
        ///     Applies the first argument to the three-parameter function wrapped into an option.
        /// </summary>
        /// <typeparam name="T1">Function's first parameter type.</typeparam>
        /// <typeparam name="T2">Function's second parameter type.</typeparam>
        /// <typeparam name="T3">Function's third parameter type.</typeparam>
        /// <typeparam name="TR">Function's return type.</typeparam>
        /// <param name="this">Function wrapped into an option.</param>
        /// <param name="arg">Optional first parameter.</param>
        public static Option<Func<T2, T3, TR>> Apply<T1, T2, T3, TR>(this Option<Func<T1, T2, T3, TR>> @this,
            Option<T1> arg)
        {
            // Only the first parameter is split off here, which leaves a two-parameter function
            // wrapped in the option.
            return Apply(@this.Map(f => FuncExtensions.CurryFirst(f)), arg);
        }

        /// <summary>
        ///     Extracts <see cref="Option" /> value to <see cref="IEnumerable{T}" />
        /// </summary>
        /// <typeparam name="T">Option's value type.</typeparam>
        /// <param name="opt">Option to exctarct a value from.</param>
        public static IEnumerable<T> AsEnumerable<T>(this Option<T> opt)
        {
            // The sequence has one element for Some and none for None. Because this is an
            // iterator, the option is only checked when the sequence is enumerated.
            if (opt.HasValue)
            {
                yield return opt.ValueOrFailure();
            }
        }

        /// <summary>
        ///     Extracts <see cref="Option" /> value to <see cref="IEnumerable{T}" />.
        /// </summary>
        /// <typeparam name="T">Option's value type.</typeparam>
        /// <typeparam name="TE">Option's error type.</typeparam>
        /// <param name="opt">Option to exctarct a value from.</param>
        public static IEnumerable<T> AsEnumerable<T, TE>(this Option<T, TE> opt)
        {
            // An error value produces an empty sequence, so the error is dropped. The check is
            // deferred until enumeration.
            if (opt.HasValue)
            {
                yield return opt.ValueOrFailure();
            }
        }

        /// <summary>
        ///     Transforms <see cref="IEnumerable{T}" />.
        /// </summary>
        /// <typeparam name="T">Enumerable's type.</typeparam>
        /// <typeparam name="TE">Option's error type.</typeparam>
        /// <param name="source">Enumerable to map to another type of enumerable.</param>
        /// <param name="empty">Value to use when enumerable is empty.</param>
        public static Option<IEnumerable<T>, TE> ToEither<T, TE>(
            this IEnumerable<T> source,
            TE empty)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // A null error value is rejected up front, even when the source is non-empty and the
            // error would never be used.
            if (empty is null)
            {
                throw new ArgumentNullException(nameof(empty));
            }

            // The source is copied into a list first, so it is enumerated exactly once; the
            // emptiness check and the returned sequence both use this copy rather than the
            // original enumerable.
            var enumerable = source.ToList();
            return enumerable.IsEmpty()
                ? Option.None<IEnumerable<T>, TE>(empty)
                : Option.Some<IEnumerable<T>, TE>(enumerable);
        }

        /// <summary>
        ///     Transforms <see cref="IEnumerable{T}" />.
        /// </summary>
        /// <typeparam name="T">Enumerable's type.</typeparam>
        /// <typeparam name="TE">Option's error type.</typeparam>
        /// <param name="source">Enumerable to map to another type of enumerable.</param>
        /// <param name="empty">Value factory used to create an error when source is empty.</param>
        public static Option<IEnumerable<T>, TE> ToEither<T, TE>(
            this IEnumerable<T> source,
            Func<TE> empty)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (empty is null)
            {
                throw new ArgumentNullException(nameof(empty));
            }

            // The source is copied into a list first, so it is enumerated exactly once and the
            // returned sequence is that copy. The error factory runs only when the list is empty.
            var enumerable = source.ToList();
            return enumerable.IsEmpty()
                ? Option.None<IEnumerable<T>, TE>(empty())
                : Option.Some<IEnumerable<T>, TE>(enumerable);
        }

        /// <summary>
        ///     Projects each element of a sequence to an option, flattens the resulting sequences into one sequence and invokes a
        ///     result
        ///     selector function on each element.
        /// </summary>
        /// <typeparam name="T">Original type.</typeparam>
        /// <typeparam name="TR">Target type.</typeparam>
        /// <param name="list"><see cref="IEnumerable{T}" /> to bind to another <see cref="IEnumerable{T}" />.</param>
        /// <param name="func">Func to use to map each value to its binded type.</param>
        public static IEnumerable<TR> Bind<T, TR>(this IEnumerable<T> list, Func<T, Option<TR>> func)
        {
            // The arguments are validated eagerly. SelectMany then defers the work until the
            // sequence is enumerated.
            if (list is null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            if (func is null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            // None results are removed and Some values are kept in source order. For example, [1,
            // 2, 3] with a function that keeps only odd numbers gives [1, 3].
            return list.SelectMany(t => func(t).AsEnumerable());
        }

        /// <summary>
        ///     Projects value of <see cref="Option{T}" /> to an <see cref="IEnumerable{T}" />.
        /// </summary>
        /// <typeparam name="T">Original type.</typeparam>
        /// <typeparam name="TR">Target type.</typeparam>
        /// <param name="opt">Option to bind.</param>
        /// <param name="func">Func to use to map value to its binded type.</param>
        public static IEnumerable<TR> Bind<T, TR>(this Option<T> opt, Func<T, IEnumerable<TR>> func)
        {
            if (func is null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            // A None option produces an empty sequence, and in that case func is never called.
            return opt.AsEnumerable().SelectMany(func);
        }

        /// <summary>
        ///     Projects value of <see cref="Option{T,TE}" /> to an <see cref="IEnumerable{T}" />.
        /// </summary>
        /// <typeparam name="T">Original type.</typeparam>
        /// <typeparam name="TR">Target type.</typeparam>
        /// <param name="opt">Option to bind.</param>
        /// <param name="func">Func to use to map value to its binded type.</param>
        public static IEnumerable<TR> Bind<T, TE, TR>(this Option<T, TE> opt, Func<T, IEnumerable<TR>> func)
        {
            if (func is null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            // An error option produces an empty sequence and the error is discarded. func is not
            // called.
            return opt.AsEnumerable().SelectMany(func);
        }

        /// <summary>
        ///     Maps option to <see cref="IObservable{T}" />.
        /// </summary>
        /// <typeparam name="T">Origin type.</typeparam>
        /// <typeparam name="TE">Error type.</typeparam>
        /// <param name="option"><see cref="Option{T}" /> to transform</param>
        /// <param name="observer">Func to create <see cref="IObservable{T}" /> if value is <see cref="Option.Some{T}" />.</param>
        public static IObservable<Option<T, TE>> MapToObservable<T, TE>(this Option<T, TE> option,
            Func<T, IObserver<Option<T, TE>>, IDisposable> observer)
        {
            // Validation happens at call time and not on subscription.
            if (observer is null)
            {
                throw new ArgumentNullException(nameof(observer));
            }

            // In the success case the subscription function runs on every subscribe, so it runs
            // again for each new subscriber. An error becomes a single None item followed by
            // completion.
            return option.Match<IObservable<Option<T, TE>>>(
                res => Observable.Create<Option<T, TE>>(obs => observer(res, obs)),
                e => Observable.Return(Option.None<T, TE>(e)));
        }

        /// <summary>
        ///     Maps option's value from type <typeparamref name="T" /> to <see cref="IObservable{T}" /> if its value is
        ///     <see cref="Option.Some{T}" />.
        /// </summary>
        /// <typeparam name="T">Origin type.</typeparam>
        /// <typeparam name="TR">Transformation type.</typeparam>
        /// <typeparam name="TE">Error type.</typeparam>
        /// <param name="option"><see cref="Option{T}" /> to transform.</param>
        /// <param name="observer">Func to create <see cref="IObservable{T}" /> if value is <see cref="Option.Some{T}" />.</param>
        public static IObservable<Option<TR, TE>> MapToObservable<T, TR, TE>(this Option<T, TE> option,
            Func<T, IObserver<Option<TR, TE>>, IDisposable> observer)
        {
            if (observer is null)
            {
                throw new ArgumentNullException(nameof(observer));
            }

            // The observer function runs on every subscription. An error becomes one None item
            // carrying the error, followed by completion.
            return option.Match<IObservable<Option<TR, TE>>>(
                res => Observable.Create<Option<TR, TE>>(obs => observer(res, obs)),
                e => Observable.Return(Option.None<TR, TE>(e)));
        }

        /// <summary>
        ///     Maps option to <see cref="IObservable{T}" /> if its value is <see cref="Option.Some{T}" />.
        /// </summary>
        /// <typeparam name="T">Origin type.</typeparam>
        /// <typeparam name="TE">Error type.</typeparam>
        /// <param name="option"><see cref="Option{T}" /> to transform.</param>
        /// <param name="stream">Func to create <see cref="IObservable{T}" /> if value is <see cref="Option.Some{T}" />.</param>
        public static IObservable<Option<T, TE>> MapToObservable<T, TE>(this Option<T, TE> option,
            Func<T, IObservable<Option<T, TE>>> stream)
        {
            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The stream factory is called right away, when this method runs, not on subscription.
            // An error becomes a single None item.
            return option.Match(stream, e => Observable.Return(Option.None<T, TE>(e)));
        }

        /// <summary>
        ///     Maps option's value from type <typeparamref name="T" /> to <see cref="IObservable{T}" /> if its value is
        ///     <see cref="Option.Some{T}" />.
        /// </summary>
        /// <typeparam name="T">Origin type.</typeparam>
        /// <typeparam name="TR">Transformation type.</typeparam>
        /// <typeparam name="TE">Error type.</typeparam>
        /// <typeparam name="TRe">Map function result error type.</typeparam>
        /// <param name="option"><see cref="Option{T}" /> to transform.</param>
        /// <param name="successValue">Value to pass to <paramref name="errorMap" /> if some.</param>
        /// <param name="errorMap">Func to create <see cref="IObservable{T}" /> if error occured.</param>
        public static IObservable<Option<TR, TRe>> MapToObservable<T, TE, TR, TRe>(this Option<T, TE> option,
            TR successValue, Func<TR, TE, Option<TR, TRe>> errorMap)
        {
            // errorMap is required even when the option is Some and the map would never be called.
            if (errorMap is null)
            {
                throw new ArgumentNullException(nameof(errorMap));
            }

            // The success value is emitted for Some and the original value is ignored. For an
            // error, errorMap receives both the success value and the error and builds the single
            // emitted item.
            return option.Match(
                _ => Observable.Return(Option.Some<TR, TRe>(successValue)),
                e => Observable.Return(errorMap(successValue, e)));
        }

        /// <summary>
        ///     Casts option from <typeparamref name="T" /> to <typeparamref name="TR" />.
        /// </summary>
        /// <typeparam name="T">Type of an option value.</typeparam>
        /// <typeparam name="TR">Type of result.</typeparam>
        /// <param name="option">Option to cast.</param>
        public static Option<TR> Cast<T, TR>(this Option<T> option)
        {
            // A present value is cast to the target type and wrapped in Some; None stays None of
            // the target type.
            return option.Match(c => Option.Some((TR)(object)c), () => Option.None<TR>());
        }

        /// <summary>
        ///     Casts option from <typeparamref name="T" /> to <typeparamref name="TR" />.
        /// </summary>
        /// <typeparam name="T">Type of an option value.</typeparam>
        /// <typeparam name="TR">Type of result.</typeparam>
        /// <typeparam name="TI">Inner type that results from mapping function.</typeparam>
        /// <param name="option">Option to cast.</param>
        /// <param name="mapping">Mapping function from <typeparamref name="T" /> to <typeparamref name="TI" />.</param>
        public static Option<TR> Cast<T, TR, TI>(this Option<T> option, Func<T, Option<TI>> mapping)
        {
            if (mapping is null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            // Mapping runs only when the option has a value; if either the option or the mapping
            // result is None, the cast receives None.
            return option.FlatMap(mapping)
                .Cast<TI, TR>();
        }
    }
}
