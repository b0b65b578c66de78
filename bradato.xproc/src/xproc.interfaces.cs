using System.Xml;
using System.Collections;
using System.Xml.Serialization;

namespace bradato.xproc
{
	/// <summary>
	/// Summary description for viComposable.
	/// </summary>
	public interface viComposable : System.Collections.IEnumerable
	{
		// properties

		string name
		{
			// Combines enumeration of child tasks with naming, counting and insertion, so jobs and
			// containers can be built and walked alike.
			get; set;
		}
		bool Container
		{
			get;
		}

		int Count
		{
			get;
		}

		int Id
		{
			get;
		}

		// functions

		void Add (viTask task);

		void Insert (int index, viTask task);


		/// <summary>
		/// The indent is passed along as a nesting depth for the written XML.
		/// </summary>
		void ToXml (XmlDocument xDoc, XmlNode parentNode, int indent);
	}


	public interface viEventHandler
	{
		/// <summary>
		/// Task started event handler.
		/// </summary>
		void OnTaskStarted(viTask task);


		void OnTaskFinished(viTask task);
	}

	/// <summary>
	/// Summary description for viEchoHandler.
	/// </summary>
	public interface viEchoHandler
	{
		void Echo (string jobName, string message);
	}


	public enum viEdition : int
	{
		/// <summary>
		/// Explicit numeric values, with Lite ordered below Enterprise.
		/// </summary>
		Lite = 2,
		Enterprise = 3
	}
}
