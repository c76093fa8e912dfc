/*
 * Minimal error-or-value type for chaining steps: Right carries a success value, Left an error,
 * and Bind, SelectMany and Select pass a Right's value on while short-circuiting on a Left.
 * SelectMany lets the type be used in C# query expressions with several from clauses.
 */
using System;

namespace Torritix.QuickConnect.Server.PasswordService.RequestAppliers
{
    /// <summary>
    /// Result of a step that either failed (Left, holding the error) or succeeded (Right, holding
    /// the value).
    /// </summary>
    abstract class Either<E, T>
    {
    }

    class Left<E, T> : Either<E, T>
    {
        public E Value { get; private set; }

        public Left(E value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    class Right<E, T> : Either<E, T>
    {
        public T Value { get; private set; }

        public Right(T value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    static class EitherExtensions
    {
        /// <summary>
        /// Wraps a plain value as a success; E must be given explicitly because it cannot be
        /// inferred from the value.
        /// </summary>
        public static Either<E, T> ToEither<E, T>(this T value)
        {
            return new Right<E, T>(value);
        }

        /// <summary>
        /// Calls func only for a Right; a Left's error is copied into a new Left of the result type
        /// so the chain carries it unchanged.
        /// </summary>
        public static Either<E, B> Bind<E, A, B>(this Either<E, A> a, Func<A, Either<E, B>> func)
        {
            var a1 = a as Right<E, A>;
            if (a1 != null)
            {
                return func(a1.Value);
            }
            return new Left<E, B>(((Left<E, A>)a).Value);
        }

        /// <summary>
        /// Does nothing for a Left.
        /// </summary>
        public static void OnSuccess<E, T>(this Either<E, T> a, Action<T> successAction)
        {
            var a1 = a as Right<E, T>;
            if (a1 != null)
            {
                successAction(a1.Value);
            }
        }

        /// <summary>
        /// Does nothing for a Right.
        /// </summary>
        public static void OnError<E, T>(this Either<E, T> a, Action<E> errorAction)
        {
            var a1 = a as Left<E, T>;
            if (a1 != null)
            {
                errorAction(a1.Value);
            }
        }

        /// <summary>
        /// Chains two dependent steps: if either yields a Left, that error is the result; otherwise
        /// select combines both values into a Right.
        /// </summary>
        public static Either<E, C>
            SelectMany<E, A, B, C>(this Either<E, A> a, Func<A, Either<E, B>> func, Func<A, B, C> select)
        {
            return a.Bind(aval =>
                func(aval).Bind(bval =>
                    select(aval, bval).ToEither<E, C>()
                    )
                );
        }

        /// <summary>
        /// Same as Bind; the selector must itself return an Either.
        /// </summary>
        public static Either<E, B> Select<E, A, B>(this Either<E, A> a, Func<A, Either<E, B>> func )
        {
            return a.Bind(func);
        }
    }
}
