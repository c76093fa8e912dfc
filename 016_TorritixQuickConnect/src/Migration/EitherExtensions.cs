/*
 * Models a step's outcome as Left for an error or Right for a value, and chains steps so the first
 * Left stops the chain. Bind runs the next step only on Right; otherwise it carries the error over
 * to the new result type. SelectMany and Select let C# query syntax do the same. ToCheckNullEither
 * and ToCheckExceptionEither turn a null or a thrown exception into a Left.
 */
using System;

namespace Torritix.QuickConnect.Migration {
    /// <summary>
    /// Result of a step: a Left holding the error or a Right holding the value.
    /// </summary>
    internal abstract class Either<E, T> {
    }

    internal class Left<E, T> : Either<E, T> {
        public E Value { get; private set; }

        public Left(E value) {
            this.Value = value;
        }

        public override string ToString() {
            return Value.ToString();
        }

        public static Left<E, T> Create(E value) {
            return new Left<E,T>(value);
        }
    }

    internal class Right<E, T> : Either<E, T> {
        public T Value { get; private set; }

        public Right(T value) {
            this.Value = value;
        }

        public override string ToString() {
            return Value.ToString();
        }

        public static Right<E, T> Create(T value) {
            return new Right<E,T>(value);
        }
    }

    internal static class EitherExtensions {
        
        public static Either<E, T> ToEither<E, T>(this T value) {
            return new Right<E, T>(value);
        }

        public static Either<E, B> Bind<E, A, B>(this Either<E, A> a, Func<A, Either<E, B>> func) {
            var r = a as Right<E, A>;
            if(r != null) { return func(r.Value); }

            // Any Either that isn't a Right is treated as a Left, so these two subclasses are the
            // only expected cases.
            return new Left<E,B>(((Left<E,A>)a).Value);
        }

        public static void OnSuccess<E, T>(this Either<E, T> a, Action<T> successAction) {
            var r = a as Right<E, T>;
            if(r != null) {
                successAction(r.Value);
            }
        }

        public static void OnError<E, T>(this Either<E, T> a, Action<E> errorAction) {
            var l = a as Left<E, T>;
            if(l != null) {
                errorAction(l.Value);
            }
        }

        /// <summary>
        /// Example: Right 2, with a func giving Right 3 and a select that adds the two, yields
        /// Right 5; a Left from either step has its error passed through unchanged.
        /// </summary>
        public static Either<E, C> SelectMany<E, A, B, C>(this Either<E, A> a, Func<A, Either<E, B>> func, Func<A, B, C> select) {
            return a.Bind((aval) => func(aval).Bind(bval => select(aval, bval).ToEither<E,C>()));
        }

        public static Either<E, B> Select<E, A, B>(this Either<E, A> a, Func<A, Either<E, B>> func) {
            return a.Bind(func);
        }

        /// <summary>
        /// For a value type T the null test is always false, so the result is always Right.
        /// </summary>
        public static Either<E, T> ToCheckNullEither<E, T>(this T value, E nullMessage) {
            if (value == null) {
                return Left<E,T>.Create(nullMessage);
            }

            return Right<E,T>.Create(value);
        }

        public static Either<E, T> ToCheckExceptionEither<E, T>(Func<T> func, Func<Exception, E> exceptionFunc) {
            try {
                return func().ToEither<E, T>();
            } catch (Exception ex) {
                return Left<E, T>.Create(exceptionFunc(ex));
            }
        }

        /// <summary>
        /// Wraps an action so that success gives Right true; any exception becomes a Left built by
        /// exceptionFunc.
        /// </summary>
        public static Either<E, bool> ToCheckExceptionEither<E>(Action func, Func<Exception, E> exceptionFunc) {
            return ToCheckExceptionEither<E,bool>(() => { func(); return true; }, exceptionFunc);
        }
    }
}
