/*
 * Wraps a Pilot object builder so that attribute writes are forwarded only when the new value
 * differs from the value already held by a given data object. All other builder operations pass
 * straight through, and the relation operations are refused. A nested observer waits for one
 * object to become loaded and synchronized, then hands it to a callback.
 */
using System;
using System.IO;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.CommonInterfaces;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    internal class SafeAttrObjectBuilderWrapper : IObjectBuilder
    {
        private readonly IObjectBuilder _builder;
        /// <summary>
        /// Source of the current attribute values that each SetAttribute compares against. It is
        /// supplied separately from the builder's own DataObject.
        /// </summary>
        private readonly IDataObject _dbObject;

        public SafeAttrObjectBuilderWrapper(IObjectBuilder originalBuilder, IDataObject dbObject)
        {
            _builder = originalBuilder;
            _dbObject = dbObject;
        }

        /// <summary>
        /// Reports the inner builder's object, not _dbObject.
        /// </summary>
        public IDataObject DataObject
        {
            get { return _builder.DataObject; }
        }

        public IObjectBuilder RemoveAttribute(string name)
        {
            return _builder.RemoveAttribute(name);
        }

        /// <summary>
        /// ModifyTime on an object whose type name is syrelin_plan is always forwarded, even when
        /// equal. Any other DateTime attribute is skipped when unchanged.
        /// </summary>
        public IObjectBuilder SetAttribute(string name, DateTime value)
        {
            IDataObject srcObj = _dbObject;

            if (IsExceptedAttrubute(srcObj, name))
                return _builder.SetAttribute(name, value);

            // Each overload returns the inner builder rather than this wrapper, so calls chained
            // on the result go directly to it and skip the comparison.
            return srcObj.GetAttribute<DateTime>(name) == value
                ? _builder
                : _builder.SetAttribute(name, value);
        }

        public IObjectBuilder SetAttribute(string name, double value)
        {
            return _dbObject.GetAttribute<double>(name) == value
                ? _builder
                : _builder.SetAttribute(name, value);
        }

        public IObjectBuilder SetAttribute(string name, int value)
        {
            // The stored value is read as long and the int is widened for the comparison. For
            // example, a stored 5 and a new value of 5 compare equal, so nothing is written.
            return _dbObject.GetAttribute<long>(name) == value
                ? _builder
                : _builder.SetAttribute(name, value);
        }

        public IObjectBuilder SetAttribute(string name, string value)
        {
            // String equality here compares by value. A stored null and a new null count as equal
            // and are skipped.
            return _dbObject.GetAttribute<string>(name) == value
                ? _builder
                : _builder.SetAttribute(name, value);
        }

        private bool IsExceptedAttrubute(IDataObject obj, string name)
        {
            return obj.Type.Name == "syrelin_plan" && name == "ModifyTime";
        }

        public IObjectBuilder AddFile(string name, Stream stream, DateTime creationTime, DateTime lastAccessTime,
            DateTime lastWriteTime)
        {
            return _builder.AddFile(name, stream, creationTime, lastAccessTime, lastWriteTime);
        }

        public IObjectBuilder AddFile(string path)
        {
            return _builder.AddFile(path);
        }

        public IObjectBuilder MakePublic()
        {
            return _builder.MakePublic();
        }

        public IObjectBuilder MakeSecret()
        {
            return _builder.MakeSecret();
        }

        public IObjectBuilder RemoveAccessRights(int positionId)
        {
            return _builder.RemoveAccessRights(positionId);
        }

        public IObjectBuilder SetAccessRights(int positionId, AccessLevel level, DateTime validThrough, bool isInherited)
        {
            return _builder.SetAccessRights(positionId, level, validThrough, isInherited);
        }

        /// <summary>
        /// This and the other relation methods throw NotSupportedException rather than forwarding.
        /// </summary>
        public IObjectBuilder AddSourceFileRelation(Guid relatedObjectId)
        {
            throw new NotSupportedException();
        }

        public IObjectBuilder AddTaskInitiatorAttachmentRelation(Guid relatedObjectId)
        {
            throw new NotSupportedException();
        }

        public IObjectBuilder AddTaskMessageAttachmentRelation(Guid relatedObjectId)
        {
            throw new NotSupportedException();
        }

        public IObjectBuilder RemoveSourceFileRelation(Guid relatedObjectId)
        {
            throw new NotSupportedException();
        }

        public IObjectBuilder RemoveTaskInitiatorAttachmentRelation(Guid relatedObjectId)
        {
            throw new NotSupportedException();
        }

        public IObjectBuilder RemoveTaskMessageAttachmentRelation(Guid relatedObjectId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Observes the stream for a single object id. It invokes the callback with that object and
        /// the stored model once the object is fully available.
        /// </summary>
        private class RootNodeF<T> : IObserver<IDataObject>
        {
            private readonly IAsconApiFacade _asconApi;
            private readonly Guid _id;
            private readonly Action<IDataObject, T> _onLoadDelegate;
            private IDataObject _source;
            private readonly T _model;
            private IDisposable _unscriber;

            public RootNodeF(Guid id, IAsconApiFacade asconApi, Action<IDataObject, T> onLoadDelegate, T model)
            {
                _id = id;
                _asconApi = asconApi;
                _onLoadDelegate = onLoadDelegate;
                _model = model;
            }

            /// <summary>
            /// Must be called before notifications can arrive. It stores the subscription handle
            /// that OnNext later disposes.
            /// </summary>
            public void Subscribe()
            {
                _unscriber = _asconApi.SubscribeObjects(new[] {_id}).Subscribe(this);
            }

            public void OnNext(IDataObject value)
            {
                // Notifications for other ids are ignored. For a matching id, the latest object is
                // kept even when it is not yet ready.
                if (value.Id != _id)
                    return;
                _source = value;

                // Both checks must pass: the object must be Loaded and also Synchronized.
                if (value.State != DataState.Loaded)
                    return;
                if (value.SynchronizationState != SynchronizationState.Synchronized) return;

                _onLoadDelegate(value, _model);
                // Ends the subscription once the callback has run, so later updates are not
                // processed.
                _unscriber.Dispose();
            }

            /// <summary>
            /// Completion and errors are ignored. If the stream ends or fails before a ready object
            /// arrives, the callback never runs.
            /// </summary>
            public void OnCompleted() {}

            public void OnError(Exception error) { }
        }
    }
}
