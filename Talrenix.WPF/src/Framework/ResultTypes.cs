/*
 * Results hold either a success value or an error. The constructor or implicit conversion used
 * picks which, and IsError records the choice. The generic base keeps both slots but fills only
 * the one that matches IsError, leaving the other at its default. Result (bool or string) and
 * ResultString add + operators that merge two results, with errors taking precedence and joined by
 * new lines.
 */
using System;

namespace Talrenix.WPF.Framework
{
    public class Result<T1, T2>
    {
        private readonly T1 _value;
        private readonly T2 _error;
        public T1 Value
        {
            get { return _value; }
        }
        public bool IsError { get; }
        public T2 Error
        {
            get { return _error; }
        }
        public Result(T1 value) : this(value, default(T2), false)
        {
        }
        public Result(T2 error) : this(default(T1), error, true)
        {
        }
        /// <summary>
        /// Only the slot named by isError keeps its argument; the other is reset to default, so an
        /// error result's Value is always default(T1).
        /// </summary>
        protected Result(T1 value, T2 error, bool isError)
        {
            IsError = isError;
            if (IsError)
            {
                _value = default(T1);
                _error = error;
            }
            else
            {
                _value = value;
                _error = default(T2);
            }
        }
        public static implicit operator Result<T1, T2>(T1 value)
        {
            return new Result<T1, T2>(value);
        }
        public static implicit operator Result<T1, T2>(T2 error)
        {
            return new Result<T1, T2>(error);
        }
        /// <summary>
        /// For an error result this yields default(T1), so a failed Result converts to false.
        /// </summary>
        public static implicit operator T1(Result<T1, T2> instance)
        {
            return instance.Value;
        }
    }
    public class Result<T> : Result<T, T>
    {
        /// <summary>
        /// The same value goes to both slots, and isError alone decides whether it ends up in Value
        /// or in Error.
        /// </summary>
        public Result(T value, bool isError = false) : base(value, value, isError)
        {
        }
    }
    public sealed class Result : Result<bool, string>
    {
        public Result(bool value) : base(value)
        {
        }
        public Result(string error) : base(error)
        {
        }
        public static implicit operator Result(bool value)
        {
            return new Result(value);
        }
        public static implicit operator Result(string error)
        {
            return new Result(error);
        }
        public static implicit operator bool(Result instance)
        {
            return instance.Value;
        }

        /// <summary>
        /// Any error wins over success. Two errors join as "e1" + NewLine + "e2", and two successes
        /// combine with AND, so true + false gives false.
        /// </summary>
        public static Result operator +(Result r1, Result r2)
        {
            if (r1.IsError && r2.IsError)
            {
                return r1.Error + Environment.NewLine + r2.Error;
            }
            else if (r1.IsError)
            {
                return r1.Error;
            }
            else if (r2.IsError)
            {
                return r2.Error;
            }
            return r1.Value && r2.Value;

        }
    }

    public sealed class ResultString : Result<string>
    {
        public ResultString(string value, bool isError = false) : base(value, isError)
        {
        }
        public static implicit operator ResultString(string value)
        {
            return new ResultString(value);
        }
        /// <summary>
        /// Returns whichever slot is set, so an error text and a value look the same once
        /// converted.
        /// </summary>
        public static implicit operator string(ResultString instance)
        {
            if (instance.IsError)
            {
                return instance.Error;
            }
            return instance.Value;
        }
        /// <summary>
        /// Two successes "a" and "b" combine to "a" + NewLine + "b".
        /// </summary>
        public static ResultString operator +(ResultString r1, ResultString r2)
        {
            if (r1.IsError && r2.IsError)
            {
                return new ResultString(r1.Error + Environment.NewLine + r2.Error, true);
            }
            else if (r1.IsError)
            {
                return new ResultString(r1.Error, true);
            }
            else if (r2.IsError)
            {
                return new ResultString(r2.Error, true);
            }
            return new ResultString(r1.Value + Environment.NewLine + r2.Value);
        }
    }
}
