/*
 * Lets a method return either a value or an error through one return type: implicit conversions
 * turn a plain bool or string into Result, so HardwareComs.Write can return true or an exception
 * message directly. Converting back to the value type yields Value, which for an error is the
 * default, false for Result.
 */
namespace Talrenix.Portal
{
    using System;

    public class Result<T1, T2>
    {
        private readonly T1 _value;

        private readonly T2 _error;

        public T1 Value { get { return _value; } }

        public bool IsError { get; }

        public T2 Error { get { return _error; } }

        public Result(T1 value) : this(value, default(T2), false)
        {
        }

        public Result(T2 error) : this(default(T1), error, true)
        {
        }

        protected Result(T1 value, T2 error, bool isError)
        {
            IsError = isError;
            if (IsError)
            {
                _value = default(T1);
                _error = error;
                return;
            }

            _value = value;
            _error = default(T2);
        }

        public static implicit operator Result<T1, T2>(T1 value) => new Result<T1, T2>(value);

        public static implicit operator Result<T1, T2>(T2 error) => new Result<T1, T2>(error);

        public static implicit operator T1(Result<T1, T2> instance) => instance.Value;
    }

    /// <summary>
    /// With one type argument the two single-argument base constructors would be ambiguous, so the
    /// flag decides whether the argument is stored as the value or as the error.
    /// </summary>
    public class Result<T> : Result<T, T>
    {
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

        public static implicit operator Result(bool value) => new Result(value);

        public static implicit operator Result(string error) => new Result(error);

        public static implicit operator bool(Result instance) => instance.Value;

        public static Result operator +(Result r1, Result r2)
        {
            // Errors win over values: two errors are joined by a newline, one error is passed on,
            // and two successes combine with AND, so true plus "timeout" gives an error Result
            // with text timeout.
            if (r1.IsError && r2.IsError)
                return r1.Error + Environment.NewLine + r2.Error;

            if (r1.IsError)
                return r1.Error;

            if (r2.IsError)
                return r2.Error;

            return r1.Value && r2.Value;
        }
    }

    public sealed class ResultString : Result<string>
    {
        public ResultString(string value, bool isError = false) : base(value, isError)
        {
        }

        public static implicit operator ResultString(string value) => new ResultString(value);

        /// <summary>
        /// Gives the error text for an error and the value otherwise, so a caller that only wants a
        /// string sees either one.
        /// </summary>
        public static implicit operator string(ResultString instance)
        {
            if (instance.IsError)
                return instance.Error;

            return instance.Value;
        }

        public static ResultString operator +(ResultString r1, ResultString r2)
        {
            if (r1.IsError && r2.IsError)
                return new ResultString(r1.Error + Environment.NewLine + r2.Error, true);

            if (r1.IsError)
                return new ResultString(r1.Error, true);

            if (r2.IsError)
                return new ResultString(r2.Error, true);

            return new ResultString(r1.Value + Environment.NewLine + r2.Value);
        }
    }
}
