// Stand-in for the RSG promises (RSG.IPromise, RSG.IPromise<T>, RSG.Promise<T>) that Proyecto26 RestClient returns:
// resolve or reject once; Then/Catch callbacks run when settled (at once if already settled).
using System;
using System.Collections.Generic;

namespace RSG
{
    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise Catch(Action<Exception> onRejected);
    }

    public interface IPromise<PromisedT>
    {
        IPromise Then(Action<PromisedT> onResolved);
        IPromise<PromisedT> Catch(Action<Exception> onRejected);
    }

    public class Promise : IPromise
    {
        private readonly List<Action> _resolved = new List<Action>();
        private readonly List<Action<Exception>> _rejected = new List<Action<Exception>>();
        private bool _settled;
        private Exception _error;

        public void Resolve()
        {
            Settle(null);
        }

        public void Reject(Exception error)
        {
            Settle(error);
        }

        public IPromise Then(Action onResolved)
        {
            Promise next = new Promise();
            Subscribe(() =>
            {
                try
                {
                    onResolved();
                    next.Resolve();
                }
                catch (Exception e)
                {
                    next.Reject(e);
                }
            }, next.Reject);
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            Promise next = new Promise();
            Subscribe(next.Resolve, e =>
            {
                // An exception thrown by onRejected escapes here in this stub; RSG catches it and
                // rejects the returned promise.
                onRejected(e);
                next.Resolve();
            });
            return next;
        }

        private void Subscribe(Action onResolved, Action<Exception> onRejected)
        {
            if (!_settled)
            {
                _resolved.Add(onResolved);
                _rejected.Add(onRejected);
            }
            else if (_error == null)
            {
                onResolved();
            }
            else
            {
                onRejected(_error);
            }
        }

        private void Settle(Exception error)
        {
            // A second resolve or reject is ignored in this stub, unlike RSG, which throws.
            if (_settled)
            {
                return;
            }
            _settled = true;
            _error = error;
            if (error == null)
            {
                _resolved.ForEach(a => a());
            }
            else
            {
                _rejected.ForEach(a => a(error));
            }
        }
    }

    public class Promise<PromisedT> : IPromise<PromisedT>
    {
        private readonly Promise _inner = new Promise();
        private PromisedT _value;

        public void Resolve(PromisedT value)
        {
            _value = value;
            _inner.Resolve();
        }

        public void Reject(Exception error)
        {
            _inner.Reject(error);
        }

        public IPromise Then(Action<PromisedT> onResolved)
        {
            return _inner.Then(() => onResolved(_value));
        }

        public IPromise<PromisedT> Catch(Action<Exception> onRejected)
        {
            Promise<PromisedT> next = new Promise<PromisedT>();
            _inner.Then(() => next.Resolve(_value)).Catch(e =>
            {
                onRejected(e);
            });
            return next;
        }
    }
}
