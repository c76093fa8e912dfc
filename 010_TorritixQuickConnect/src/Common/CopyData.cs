using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using System.Xml;

namespace Torritix.QuickConnect.Common
{
    /// <summary>
    /// Every change builds a new collection and swaps the reference, so readers holding the old one
    /// never see a half-finished write.
    /// </summary>
    public static class CopyOnWrite
    {
        public static void Clear<K, V>(ref Dictionary<K, V> dictionary)
        {
            // The comparer is carried over so the new dictionary still matches keys the same way.
            var result = new Dictionary<K, V>(dictionary.Comparer);
            //we need this since we want to keep method atomic and don't want concurrent read and write spoil stuff
            //donnt forget that exception should be threaded in a case map fill would fail atomicy will be broken
            //and event more - nothing will be changed
            dictionary = result;
        }

        public static void Add<K, V>(ref Dictionary<K, V> dictionary, K key, V value)
        {
            // If Add throws on a duplicate key, the reference is left unchanged.
            var result = new Dictionary<K, V>(dictionary, dictionary.Comparer);//we need this since we want to keep method atomic and don't want concurrent read and write spoil stuff
            //donnt forget that exception should be threaded in a case map fill would fail atomicy will be broken
            //and event more - nothing will be changed
            result.Add(key, value);
            dictionary = result;
        }

        public static bool Remove<K, V>(ref Dictionary<K, V> dictionary, K key)
        {
            var result = new Dictionary<K, V>(dictionary, dictionary.Comparer);//we need this since we want to keep method atomic and don't want concurrent read and write spoil stuff
            //donnt forget that exception should be threaded in a case map fill would fail atomicy will be broken
            //and event more - nothing will be changed
            var res = result.Remove(key);
            dictionary = result;
            return res;
        }

        public static bool Remove<K, V>(ref Dictionary<K, V> dictionary, K key, out V oldValue)
        {
            var result = new Dictionary<K, V>(dictionary, dictionary.Comparer);//we need this since we want to keep method atomic and don't want concurrent read and write spoil stuff
            //donnt forget that exception should be threaded in a case map fill would fail atomicy will be broken
            //and event more - nothing will be changed
            var found = result.TryGetValue(key, out oldValue);
            if (found)
            {
                result.Remove(key);
            }
            dictionary = result;
            return found;
        }

        public static void SetValue<K, V>(ref Dictionary<K, V> dictionary, K key, V value)
        {
            var result = new Dictionary<K, V>(dictionary, dictionary.Comparer);//we need this since we want to keep method atomic and don't want concurrent read and write spoil stuff
            //donnt forget that exception should be threaded in a case map fill would fail atomicy will be broken
            //and event more - nothing will be changed
            result[key] = value;
            dictionary = result;
        }

        public static bool SetValue<K, V>(ref Dictionary<K, V> dictionary, K key, V value, out V oldValue)
        {
            var result = new Dictionary<K, V>(dictionary, dictionary.Comparer);//we need this since we want to keep method atomic and don't want concurrent read and write spoil stuff
            //donnt forget that exception should be threaded in a case map fill would fail atomicy will be broken
            //and event more - nothing will be changed
            var res = result.TryGetValue(key, out oldValue);
            // The indexer overwrites an existing key where Add would throw.
            result[key] = value;
            dictionary = result;
            return res;
        }

        public static void Add<T>(ref List<T> list, T value)
        {
            var result = new List<T>(list);//we need this since we want to keep method atomic and don't want concurrent read and write spoil stuff
            //donnt forget that exception should be threaded in a case map fill would fail atomicy will be broken
            //and event more - nothing will be changed
            result.Add(value);
            list = result;
        }

        public static bool Remove<T>(ref List<T> list, T value)
        {
            var result = new List<T>(list);//we need this since we want to keep method atomic and don't want concurrent read and write spoil stuff
            //donnt forget that exception should be threaded in a case map fill would fail atomicy will be broken
            //and event more - nothing will be changed
            var res = result.Remove(value);
            list = result;
            return res;
        }
    }

    /// <summary>
    /// Builds and caches a copy of the master dictionary on first read.
    /// </summary>
    public static class CopyOnRead
    {
        public static Dictionary<K, V> GetCopy<K, V>(object syncObj, Dictionary<K, V> masterCopy, ref Dictionary<K, V> cachedCopy)
        {
            var res = cachedCopy;
            if (res == null)
            {
                // Two threads can both find the cache null and each build a copy; the last one
                // assigned wins, and both copies are equal.
                lock (syncObj)
                {
                    res = new Dictionary<K, V>(masterCopy, masterCopy.Comparer);
                    cachedCopy = res;
                }
            }
            return res;
        }
    }

    public static class DataContractSerializationTools
    {
        /// <summary>
        /// Replaced through CopyOnWrite, so readers can look it up without taking the lock.
        /// </summary>
        static Dictionary<Type, DataContractSerializer> serializers = new Dictionary<Type, DataContractSerializer>();
        static readonly object serializersLock = new object();
        static XmlWriterSettings writerSettings;

        static DataContractSerializationTools()
        {
            writerSettings = new XmlWriterSettings();
            writerSettings.OmitXmlDeclaration = true;
        }

        /// <summary>
        /// The serializer is chosen by the runtime type, so a derived object keeps its own members;
        /// a null object gives null.
        /// </summary>
        public static string Serialize<T>(T t)
        {
            if (t == null)
            {
                return null;
            }

            var serializer = PrepareSerializer(t.GetType());
            using (var ws = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(ws, writerSettings))
                {
                    serializer.WriteObject(xmlWriter, t);
                }
                return ws.ToString();
            }
        }

        public static T Deserialize<T>(string str)
        {
            var serializer = PrepareSerializer(typeof(T));
            using (StringReader rdr = new StringReader(str))
            {
                using (var xmlReader = XmlReader.Create(rdr))
                {
                    return (T)serializer.ReadObject(xmlReader);
                }
            }
        }

        /// <summary>
        /// Makes a deep copy by round-tripping through XML; a subtype copied as T is read back
        /// through its own runtime type's serializer.
        /// </summary>
        public static T Copy<T>(T t)
        {
            if (t == null)
            {
                return t;
            }
            var serializer = PrepareSerializer(t.GetType());
            using (StringReader rdr = new StringReader(Serialize(t)))
            {
                using (var xmlReader = XmlReader.Create(rdr))
                {
                    return (T)serializer.ReadObject(xmlReader);
                }
            }
        }

        private static DataContractSerializer PrepareSerializer(Type t)
        {
            // Checked outside the lock, so two threads can both create a serializer; the later one
            // simply replaces the earlier.
            if (!serializers.ContainsKey(t))
            {
                lock (serializersLock)
                {
                    CopyOnWrite.SetValue(ref serializers, t, new DataContractSerializer(t));
                }
            }
            return serializers[t];
        }
    }

    public static class ExceptionUtils
    {
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public static bool TryDispose(IDisposable disposable)
        {
            return TryExecute(disposable.Dispose, ex => log.WarnException("Can't Dispose() object", ex));
        }

        /// <summary>
        /// Swallows every exception, including any thrown by failAction, and reports failure as
        /// false.
        /// </summary>
        public static bool TryExecute(Action action, Action<Exception> failAction)
        {
            bool res = true;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (failAction != null)
                {
                    try
                    {
                        failAction(ex);
                    }
                    catch { }
                }
                res = false;
            }

            return res;
        }

        public static T Execute<T, NewExceptionT>(Func<T> func, Converter<Exception, NewExceptionT> exceptionConverter)
                    where NewExceptionT : Exception
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                // Throws the converted exception in place of the original, so the original is kept
                // only if the converter wraps it.
                throw exceptionConverter(ex);
            }
        }


        public static void Execute<NewExceptionT>(Action action, Converter<Exception, NewExceptionT> exceptionConverter)
                    where NewExceptionT : Exception
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                throw exceptionConverter(ex);
            }
        }
    }
}
