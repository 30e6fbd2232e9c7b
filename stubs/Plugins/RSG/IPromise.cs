// Stand-in for the RSG promise library (RSG.IPromise, RSG.Promise): a value or an error that comes later.
using System;
using System.Collections.Generic;

namespace RSG
{
    /// <summary>A value that becomes available later, or an error instead.</summary>
    public interface IPromise<PromisedT>
    {
        /// <summary>Calls one of the handlers once the promise is settled (at once if it already is).</summary>
        void Done(Action<PromisedT> onResolved, Action<Exception> onRejected);
    }

    /// <summary>A promise settled by its maker with Resolve or Reject, once.</summary>
    public class Promise<PromisedT> : IPromise<PromisedT>
    {
        private readonly List<KeyValuePair<Action<PromisedT>, Action<Exception>>> _handlers = new List<KeyValuePair<Action<PromisedT>, Action<Exception>>>();
        private bool _settled;
        private PromisedT _value;
        private Exception _error;

        public void Resolve(PromisedT value)
        {
            Settle();
            _value = value;
            foreach (var handler in _handlers)
            {
                handler.Key?.Invoke(value);
            }
            _handlers.Clear();
        }

        public void Reject(Exception ex)
        {
            Settle();
            _error = ex;
            foreach (var handler in _handlers)
            {
                handler.Value?.Invoke(ex);
            }
            _handlers.Clear();
        }

        public void Done(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            if (!_settled)
            {
                _handlers.Add(new KeyValuePair<Action<PromisedT>, Action<Exception>>(onResolved, onRejected));
            }
            else if (_error != null)
            {
                onRejected?.Invoke(_error);
            }
            else
            {
                onResolved?.Invoke(_value);
            }
        }

        private void Settle()
        {
            if (_settled)
            {
                throw new InvalidOperationException("The promise is already settled.");
            }
            _settled = true;
        }
    }
}
