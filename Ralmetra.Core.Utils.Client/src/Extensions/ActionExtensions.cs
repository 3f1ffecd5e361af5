/*
 * Supplies empty delegates taking zero, one or two parameters. It also turns void actions of the
 * same arities into functions that return the Rx Unit value, so an action can go where a Func is
 * required. Each conversion checks for null when it is called, not later when the returned
 * function runs.
 */
using System;
using System.Reactive;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class ActionExtensions
    {
        public static Action NoOp()
        {
            return () => { };
        }

        public static Action<T> NoOp<T>()
        {
            return _ => { };
        }

        public static Action<T1, T2> NoOp<T1, T2>()
        {
            return (_, _) => { };
        }

        public static Func<Unit> ToFunc(this Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            
            return () =>
            {
                action.Invoke();
                // The action runs first, so any exception it throws propagates and Unit.Default is
                // never returned; Unit carries no data and only marks completion.
                return Unit.Default;
            };
        }

        public static Func<T, Unit> ToFunc<T>(this Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            
            return t =>
            {
                action.Invoke(t);
                return Unit.Default;
            };
        }

        public static Func<T1, T2, Unit> ToFunc<T1, T2>(this Action<T1, T2> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            
            return (t1, t2) =>
            {
                action.Invoke(t1, t2);
                return Unit.Default;
            };
        }
    }
}
