using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using CalteBex.Logging;

namespace CalteBex.Gadgets
{
	/// <summary>
	/// Utility class for XML Serialization methods.  Specify some type T, and can serialize
	/// or deserialize for that type.
	/// </summary>
	public class XMLSerialization<T> 
	{
		XmlSerializer m_xmlSer = null;

		public XMLSerialization()
            : this(null)
        {
        }

		/// <summary>
		/// Constructor with extra types, used for serializability of types that are derived
		/// from a base class.
		/// </summary>
		/// <param name="extraTypes">Array of type objects.</param>
		public XMLSerialization(Type[] extraTypes)
		{
			try 
			{
				// get the xml serializer for our type
                if (extraTypes == null)
                {
                    // A null extraTypes array selects the serializer for T alone.
                    m_xmlSer = new XmlSerializer(typeof(T));
                }
                else
                {
                    // Extra types let derived classes appear where a member is declared as their
                    // base type.
                    m_xmlSer = new XmlSerializer(typeof(T), extraTypes);
                }


				// add the event handlers
				m_xmlSer.UnknownAttribute += new XmlAttributeEventHandler(OnUnknownAttribute);
				// The handlers only log. Unknown content is skipped and deserialization continues.
				m_xmlSer.UnknownElement += new XmlElementEventHandler(OnUnknownElement);
				m_xmlSer.UnreferencedObject += new UnreferencedObjectEventHandler(OnUnreferencedObject);
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Serializer exposed for external use.
		/// </summary>
		public XmlSerializer Serializer 
		{
			get
			{
				return m_xmlSer;
			}
		}

		/// <summary>
		/// This function serializes the passed in object and creates an xml string.
		/// 
		/// returns - the created xml string
		/// </summary>
		public string SerializeObject(T obj)
		{
			MemoryStream memStream = null;
			string objStr = "";
			try
			{
				memStream = new MemoryStream();

				m_xmlSer.Serialize(memStream, obj);

				// GetBuffer returns the whole internal array, which can be longer than the data,
				// so only Length bytes are decoded.
				byte[] buff = memStream.GetBuffer();

				// The serializer writes UTF-8.
				objStr = Encoding.UTF8.GetString(buff, 0, (int)memStream.Length);
			}
			catch(Exception e)
			{
                // On any failure the result is an empty string, after logging.
                SELogging.HandleException(SEExceptionPolicy.UnexpectedException, e);
				objStr = "";
			}
            finally
            {
                if (memStream != null)
                    memStream.Close();
            }

			return objStr;
		}

		/// <summary>
		/// Deserialize an xml string and create an object.
		/// </summary>
		/// <param name="objStr">XML string of the object to create.</param>
		/// <returns> the newly created os specified type.</returns>
		public T DeserializeObject(string objStr)
		{
			T obj = default(T);
			MemoryStream memStream = null;
			try
			{
				// Encoded as UTF-8, the encoding SerializeObject decodes.
				byte[] byteData = Encoding.UTF8.GetBytes(objStr);
				memStream = new MemoryStream(byteData, false);

				obj = (T)m_xmlSer.Deserialize(memStream);

			}
			catch(Exception e)
			{
                SELogging.HandleException(SEExceptionPolicy.UnexpectedException, e);
				// Failure yields default(T), which is null for reference types.
				obj = default(T);
			}
            finally
            {
				if (memStream != null)
					memStream.Close();
            }
			return obj;
		 }

		/// <summary>
		/// Serialize an object and save to the specified file.
		/// </summary>
		/// <param name="filename">Full path of file.</param>
		/// <returns>true for success, false for failure</returns>
		public bool SaveObject(T obj, string filename)
		{
			StreamWriter writer = null;
			bool ret = false;

			try 
			{
				// StreamWriter overwrites any existing file and writes UTF-8.
				writer = new StreamWriter(filename);

				m_xmlSer.Serialize(writer, obj);

				ret = true;
			}
			catch(Exception e)
			{
                SELogging.HandleException(SEExceptionPolicy.UnexpectedException, e);
				ret = false;
			}
            finally
            {
                if (writer != null)
                    writer.Close();
            }
			return ret;
		}

		/// <summary>
		/// Deserialize an object from a specified file, returning a new object.
		/// </summary>
		/// <param name="filename">Full path to file containing serialized objects.</param>
		/// <returns>an object of the specified type</returns>
		public T LoadObject(string filename)
		{
			T obj = default(T);
			TextReader reader = null;

			try 
			{
				reader = new StreamReader(filename);

				obj = (T)m_xmlSer.Deserialize(reader);
			}
			catch(Exception e)
			{
				// Unlike the other methods here, a failure reaches the caller instead of being
				// logged.
				throw e;
			}
            finally
            {
                if (reader != null)
                    reader.Close();
            }
			return obj;
		}

		/// <summary>
		/// The handlers are virtual so a derived class can change what gets logged.
		/// </summary>
		protected virtual void OnUnknownAttribute(object sender, XmlAttributeEventArgs e) {
			string msg = "Unknown XML attribute : " + e.Attr.Name;
			msg += ", at line " + e.LineNumber.ToString() ;
			msg += ", for object " + e.ObjectBeingDeserialized.GetType().ToString(); 

			// these unknowns are normal in the ABDO file, so keep them out of the log
			if (e.Attr.Name != "xsi:type" && e.ObjectBeingDeserialized.GetType().ToString() != "TormeVo.ABDO.Expression") 
			{
				// Logging needs both tests to pass. An xsi:type attribute on any object, or any
				// attribute on that expression type, is dropped silently.
				SELogging.Write(msg, SELoggingPriority.Information);
			}
		}

		protected virtual void OnUnknownElement(object sender, XmlElementEventArgs e) {
			string msg = "Unknown XML element : " + e.Element.Name;
			msg += ", at line " + e.LineNumber.ToString() ;
			msg += ", for object " + e.ObjectBeingDeserialized.GetType().ToString(); 
			SELogging.Write(msg, SELoggingPriority.Information);
		}

		protected virtual void OnUnreferencedObject(object sender, UnreferencedObjectEventArgs e)
		{
			string msg = "Unreferenced XML object : ";
			msg += e.UnreferencedObject.GetType().ToString();
			SELogging.Write(msg, SELoggingPriority.Information);
		}
	}
}
