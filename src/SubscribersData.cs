/*
 * Keeps the program's single list of subscribers and saves it to, or loads it from, a file under
 * the user's application-data folder. Save serializes the list to XML in memory, turns it into a
 * string and writes it either encrypted with the settings password or protected. Load reverses
 * those steps under the current setting and replaces the list. Load reports failure as a
 * LoadReasults value and Save as false.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Up2Date
{
    public class SubscribersData
    {
        /// <summary>
        /// The private constructor makes this the only instance, and the static Save and Load work
        /// on its list.
        /// </summary>
        public static SubscribersData Instance = new SubscribersData();
        public static string DATA_FILE_NAME = "Up2Date.dat";

        public enum LoadReasults
        {
            OK,
            IOERROR,
            CRYPTERROR,
        }

        private List<Subscriber> subscribers = new List<Subscriber>();

        private SubscribersData()
        {
        }

        /// <summary>
        /// Removes only the first subscriber whose Subject matches exactly; an unknown subject
        /// changes nothing.
        /// </summary>
        public void removeSubscriber(string subject)
        {
            Subscriber destSubscriber = null;
            foreach (Subscriber subscriber in subscribers)
            {
                if (subscriber.Subject == subject)
                {
                    destSubscriber = subscriber;
                    break;
                }
            }

            if (destSubscriber != null)
            {
                subscribers.Remove(destSubscriber);
            }
        }

        /// <summary>
        /// No duplicate check is made, so two subscribers can share a subject, and getSubscriber
        /// and removeSubscriber then reach only the earlier one.
        /// </summary>
        public void addSubscriber(Subscriber.SubscribersType type, string subject, string userName, string password, TimeSpan refresh)
        {
            subscribers.Add(new Subscriber(type, subject, userName, password, refresh));
        }

        public void addSubscriber(Subscriber.SubscribersType type, string subject, string url, TimeSpan refresh)
        {
            subscribers.Add(new Subscriber(type, subject, url, refresh));
        }

        public Subscriber getSubscriber(string subject)
        {
            Subscriber destSubscriber = null;
            foreach (Subscriber subscriber in subscribers)
            {
                if (subscriber.Subject == subject)
                {
                    destSubscriber = subscriber;
                    break;
                }
            }
            return destSubscriber;
        }
        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers are what the next Save
        /// writes.
        /// </summary>
        public List<Subscriber> getSubscribers()
        {
            return subscribers;
        }

        public static bool Save()
        {
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Up2Date"))
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Up2Date");

            try
            {
                string strData;

                MemoryStream _MemoryStream = new MemoryStream();
                XmlSerializer serializer = new XmlSerializer(typeof(List<Subscriber>));
                serializer.Serialize(_MemoryStream, Instance.subscribers);

                using (StreamReader _StreamReader = new StreamReader(_MemoryStream))
                {
                    // Serialize leaves the position at the end of the XML; without rewinding,
                    // ReadToEnd would return an empty string.
                    _MemoryStream.Seek(0, SeekOrigin.Begin);
                    strData = _StreamReader.ReadToEnd();
                }

                StreamWriter _StreamWriter = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Up2Date\\" + DATA_FILE_NAME);
                // Without password protection the data is kept under the user's own key (DPAPI).
                // Changing the protection setting or password between a save and the next load
                // makes decryption fail.
                if (Settings.instance.PasswordProtection)
                    _StreamWriter.Write(Utils.Encrypt(strData, Settings.instance.Password, true));
                else
                    _StreamWriter.Write(Utils.Protect(strData));
                _StreamWriter.Close();
                return true;
            }
            catch (Exception)
            {
                // Any failure during serializing, encrypting or writing is reported only as false.
                return false;
            }
        }

        public static LoadReasults Load()
        {
            try
            {
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Up2Date\\" + DATA_FILE_NAME))
                {
                    string utf8Data;

                    StreamReader _StreamReader = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Up2Date\\" + DATA_FILE_NAME);

                    utf8Data = _StreamReader.ReadToEnd();
                    _StreamReader.Close();

                    // The length is only an initial capacity; the stream grows as the decrypted
                    // text is written.
                    MemoryStream _MemoryStream = new MemoryStream(utf8Data.Length);
                    StreamWriter _StreamWriter = new StreamWriter(_MemoryStream);
                    
                    if (Settings.instance.PasswordProtection)
                        _StreamWriter.Write(Utils.Decrypt(utf8Data, Settings.instance.Password, true));
                    else
                        _StreamWriter.Write(Utils.Unprotect(utf8Data));
                    // The writer buffers, so without Flush the memory stream could still be empty
                    // or partial when the deserializer reads it.
                    _StreamWriter.Flush();

                    _MemoryStream.Seek(0, SeekOrigin.Begin);

                    XmlSerializer _XmlSerializer = new XmlSerializer(typeof(List<Subscriber>));
                    // The list is replaced only after deserializing succeeds; on any error the
                    // previous list stays in place.
                    Instance.subscribers = (List<Subscriber>)_XmlSerializer.Deserialize(_MemoryStream);
                    _StreamWriter.Close();
                    return LoadReasults.OK;


                }
                else
                    return LoadReasults.IOERROR;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // Reported separately so callers can tell a failed decryption from a missing file,
                // a read error or malformed XML, which all come back as IOERROR.
                return LoadReasults.CRYPTERROR;
            }
            catch (Exception)
            {
                return LoadReasults.IOERROR;
            }
        }

    }
}
