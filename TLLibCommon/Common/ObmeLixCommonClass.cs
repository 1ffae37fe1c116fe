/*
 * Provides a Dictionary that XmlSerializer can read and write, and a helper that runs a delegate
 * on its own STA thread and reports the outcome as a Task. In the XML form, each entry is a
 * KeyValuePair element holding a Key element and a Value element. The key and value are each
 * written with an XmlSerializer built for their own type. ReadXml expects exactly the layout that
 * WriteXml produces.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Threading;

namespace ObmeLix.Common
{
    public class DictionaryEx<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public DictionaryEx() : base() { }
        public DictionaryEx(IEqualityComparer<TKey> comparer) : base(comparer) { }

        /// <summary>
        /// XmlSerializerに必要です。常にnullを返す。
        /// </summary>
        /// <returns>常にnull。</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// xmlからデシリアライズします。
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // IsEmptyElement must be read before Read moves past the wrapper start tag, because an
            // empty wrapper such as a self-closing tag has no end tag left to consume.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty) return;

            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Each pass consumes one complete KeyValuePair element, and the loop stops on the
            // wrapper's end tag.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                //ノード名がKeyValuePair。
                reader.ReadStartElement("KeyValuePair");

                //ノード名がKey。
                reader.ReadStartElement("Key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                //ノード名がValue。
                reader.ReadStartElement("Value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadEndElement();

                // Add throws on a key already present under the dictionary's comparer, which
                // aborts the whole read.
                base.Add(key, value);
                // MoveToContent skips whitespace between pairs, so the loop test sees either the
                // next element or the closing tag.
                reader.MoveToContent();
            }
            //ノード名がSerializableDictionaryの終了タグ。
            reader.ReadEndElement();
        }
        /// <summary>
        /// xmlにシリアライズします。
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Only the pairs are written here, because the enclosing element is written by the
            // XmlSerializer that calls WriteXml.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("KeyValuePair");

                writer.WriteStartElement("Key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("Value");
                valueSerializer.Serialize(writer, this[key]);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// Task classではSTA threadが使用できないので、STAで使用するTaskの標準クラスを定義
    /// </summary>
    public class STATask
    {
        /// <summary>
        /// Every call creates and starts a new thread in the STA apartment. An exception from func
        /// faults the returned Task instead of escaping on that thread. The result is exposed only
        /// through the non-generic Task.
        /// </summary>
        public static Task Run<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            var thread = new Thread(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }

        public static Task Run(Action act)
        {
            // Wraps the action in a function that returns a placeholder value, so both overloads
            // share one thread path.
            return Run(() => { act(); return true; });
        }
    }

}
