using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Toolkit.ExceptionManagement;
using System.Diagnostics.CodeAnalysis;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    /// <summary>
    /// A collection of IChannel values. The list is thread safe.
    /// </summary>
    /// <remarks>
    /// This class wraps two datastructures. The first one has a key for channel ID and a value of IChannel. we can search for a channel
    /// using a channel ID alone, or retrieve all the channels using the enumerator. However a channel ID is not the same as channel name.
    /// To resolve this a second dictionary is created that has a key of channel name and a value of channel ID. In this way we can retrieve a
    /// channel quickly using its name with with two hash lookup operations. 
    /// </remarks>
    public class BaseChannelContainer : ISystemChannels, IList, ICollection, IEnumerable, IDisposable
    {
        #region Members

        /// <summary>
        /// Keyed by ChannelID. Its SyncRoot is the one lock that guards all three collections in
        /// Add, Remove and the lookups.
        /// </summary>
        private HybridDictionary _Channels = new HybridDictionary();
        /// <summary>
        /// Maps ChannelName to ChannelID, so a lookup by name takes two hash lookups.
        /// </summary>
        private HybridDictionary _ChannelsNameKey = new HybridDictionary();
        /// <summary>
        /// Keeps insertion order for enumeration, IndexOf and the integer indexer. The indices in
        /// ListChanged refer to positions in this list.
        /// </summary>
        private ArrayList _ChannelsList = new ArrayList();


        #endregion


        /// <summary>
        /// Protected, so only derived containers such as SystemChannels and UserChannels create
        /// instances.
        /// </summary>
        protected BaseChannelContainer()
        {
    
        }


        #region Methods

        /// <summary>
        /// Adds a channel to the container
        /// </summary>
        /// <param name="channel"></param>
        public void Add(IChannel channel)
        {
            lock (_Channels.SyncRoot)
            {
                // HybridDictionary.Add throws on a duplicate or null ID before anything else
                // changes, so the three collections stay in step.
                _Channels.Add(channel.ChannelID, channel);
                // The indexer overwrites rather than throws. A second channel with the same name
                // takes over the name, and the first one stays reachable by ID only.
                _ChannelsNameKey[channel.ChannelName] = channel.ChannelID;
                _ChannelsList.Add(channel);
            }
            // The subscription and the event are outside the lock, so listener code never runs
            // while this method holds it.
            channel.ChannelChanged += new EventHandler(ChannelValuesChangedEvent);
            // The index is the channel's position in _ChannelsList. It is Count-1 when no other
            // Add has run in between.
            OnListChangedEvent(new ListChangedEventArgs(ListChangedType.ItemAdded, _ChannelsList.IndexOf(channel)));
    

        }
                

        /// <summary>
        /// Returns IEnumerator for iterating the channels held by the container
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerates in insertion order, the same order the integer indexer uses.
            return _ChannelsList.GetEnumerator();
        }


        #endregion

        #region ISystemChannels Members

        /// <summary>
        /// Gets the value associated with a specified channel name. This method is a required method by most other
        /// parts of the application
        /// </summary>
        /// <value></value>
        public IChannel this[string channelName]
        {
            get
            {             
                string ID;
                lock (_Channels.SyncRoot)
                {
                    // An unknown name gives null here, and the indexer then returns null instead
                    // of throwing.
                    ID = (string)_ChannelsNameKey[channelName];
                }
                if (ID != null)
                {
                    // return the object (if exists) from the channel collection
                    return GetChannelID(ID);
                }
                return null;

            } 
        }

        /// <summary>
        /// Gets an IChannel associated with an ID. ID is a unique ID name like "Core.Nav.WGS84.SOG"
        /// NOTE: Thread Safe method.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IChannel GetChannelID(string id)
        {
            lock (_Channels.SyncRoot)
            {
                // A missing ID yields null through "as".
                return _Channels[id] as IChannel;
            }
        }

        /// <summary>
        /// Gets a collection of channel names held by the channel manager
        /// </summary>
        /// <value></value>
        public ICollection ChannelNames
        {
            get
            {
                // Keys are channel names. After a duplicate-name Add, that name appears once.
                return _ChannelsNameKey.Keys;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose pattern
        /// </summary>
        public void Dispose()
        {
            if (_Channels != null)
            {
                // Iterates the by-ID map, so a channel whose name was taken over is still
                // disposed.
                foreach (IChannel channel in _Channels.Values)
                {
                    // Detaches before disposing, so a channel's final change does not raise
                    // ItemChanged on this container.
                    channel.ChannelChanged -= new EventHandler(ChannelValuesChangedEvent);
                    channel.Dispose();

                }
                // Cleared after the loop, because changing a collection while enumerating it
                // throws.
                _Channels.Clear();
                // After Dispose, the nulled fields make any further member call fail, while a
                // second Dispose does nothing.
                _Channels = null;
            }
            if (_ChannelsNameKey != null)
            {
                _ChannelsNameKey.Clear();
                _ChannelsNameKey = null;
            }
            if (_ChannelsList != null)
            {
                _ChannelsList.Clear();
                _ChannelsList = null;
            }

        }

        #endregion

        #region ListChanged Delegate and Event Handlers

        /// <summary>
        /// Raised synchronously on whichever thread changed the list or the channel.
        /// </summary>
        protected virtual void OnListChangedEvent(ListChangedEventArgs args)
        {
            if (_ListChangedEventHandler != null)
            {
                _ListChangedEventHandler(this, args);
            }
        }

        private ListChangedEventHandler _ListChangedEventHandler;
        public event ListChangedEventHandler ListChanged
        {
            // Synchronized accessors lock on the instance, so concurrent add and remove calls do
            // not lose each other's delegates.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _ListChangedEventHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _ListChangedEventHandler -= value; }
        }

        private void ChannelValuesChangedEvent(Object sender, EventArgs e)
        {
            // Gives -1 when the sender is no longer in the list.
            int index = IndexOf(sender);
            OnListChangedEvent(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
        }

        #endregion

        #region IList Members

        /// <summary>
        /// We dont allow channels to be deleted or added to, so this is always read only
        /// </summary>
        /// <value></value>
        public bool IsReadOnly
        {
            // Only the IList mutators are refused. The public Add(IChannel) and Remove still
            // change the contents.
            get { return true; }
        }

        /// <summary>
        /// Gets the channel at a specific index in the list (Container)
        /// </summary>
        [Obsolete("Use object GetChannelID(string ID) now as channel Id's are not integers!!", false)]
        public object this[int index]
        {
            get
            {
                // Index means insertion position. An out-of-range index throws
                // ArgumentOutOfRangeException.
                return _ChannelsList[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Remove object from a certain index
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Insert an object at a particular index
        /// </summary>
        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes an item from channel container
        /// </summary>
        /// <param name="value"></param>
        public void Remove(object value)
        {
            // Precondition: value is an IChannel, because ChannelID and ChannelName are read from
            // it unguarded.
            IChannel channel = value as IChannel;
            int index;
            lock (_Channels.SyncRoot)
            {
                // The index is captured before removal, so ItemDeleted reports the position the
                // channel had.
                index = _ChannelsList.IndexOf(channel);
                _Channels.Remove(channel.ChannelID);
                _ChannelsNameKey.Remove(channel.ChannelName);
                _ChannelsList.Remove(channel);
            }
            // Delegate removal matches by target and method, so this new instance detaches the
            // handler added in Add.
            channel.ChannelChanged -= new EventHandler(ChannelValuesChangedEvent);
            OnListChangedEvent(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }


        /// <summary>
        /// Determines whether this collection contains the specified channel.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Contains(object value)
        {
            return _ChannelsList.Contains(value);
        }

        /// <summary>
        /// Clears the channel container
        /// </summary>
        public void Clear()
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Get the index of a channel in the colllection
        /// </summary>
        public int IndexOf(object value)
        {
            return _ChannelsList.IndexOf(value);
        }

        /// <summary>
        /// We dont allow channels to be deleted or added to, so this is always read only
        /// </summary>
        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// We dont allow channels to be deleted or added to, so this is always a fixed size
        /// </summary>
        /// <value></value>
        public bool IsFixedSize
        {
            get { return true; }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Gets a value indicating whether access to the collection is synchronized (thread-safe).
        /// </summary>
        /// <value></value>
        public bool IsSynchronized
        {
            // Reports the inner ArrayList's own flag, not the SyncRoot locking done in this class.
            get { return _ChannelsList.IsSynchronized; }
        }

        /// <summary>
        /// Gets the number of elements contained in the collection
        /// </summary>
        public int Count
        {
            get
            {
                return _ChannelsList.Count;
            }
        }

        /// <summary>
        /// Copies the elements of the collection to an Array
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            _ChannelsList.CopyTo(array, index);
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the collection.
        /// </summary>
        /// <value></value>
        public object SyncRoot
        {
            // This is the list's SyncRoot, not the _Channels.SyncRoot that Add and Remove lock on.
            get { return _ChannelsList.SyncRoot; }
        }


        #endregion
    }
}
