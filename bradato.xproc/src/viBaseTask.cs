using System.Collections;
using System.ComponentModel;
using System.Xml;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.Specialized;
using System;
using System.Reflection;

using bradato.xproc.attributes;


namespace bradato.xproc
{
	#region viBaseTask

	/// <summary>
	/// Summary description for viBaseTask.
	/// </summary>
	[Serializable]
	public abstract class viBaseTask : viComposable, IEnumerable
	{
		#region viAttributeConfigurator
		public class viAttributeConfigurator
		{
			#region private members

			private readonly viBaseTask _baseTask;
			private readonly XmlNode _baseTaskXml;
			private readonly bool _strict;
			private readonly StringCollection _unprocessedAttributes;

			#endregion

			#region properties

			public viBaseTask BaseTask { get{ return _baseTask;} }
			public string ElementName { get{ return _baseTask.ElementName;} }
			public XmlNode BaseTaskXml { get { return _baseTaskXml; } }
			public StringCollection UnprocessedAttributes { get { return _unprocessedAttributes;} } 

			#endregion

			#region constructors
			public viAttributeConfigurator(viBaseTask baseTask, XmlNode baseTaskNode, bool strict)
			{
				if (baseTask == null)
				{
					throw new ArgumentNullException("baseTask");
				}

				if (baseTaskNode == null)
				{
					throw new ArgumentNullException("baseTaskNode");
				}

				_baseTask = baseTask;
				_baseTaskXml = baseTaskNode;
				_strict = strict;

				//create a collection of XML attributes that can be checked
				//off as they are processed
				_unprocessedAttributes = new StringCollection();
				foreach (XmlAttribute xmlAttribute in baseTaskNode.Attributes)
				{
					//name is common to all task attributes
					if (xmlAttribute.Name != "name")
						_unprocessedAttributes.Add(xmlAttribute.Name);
				}
			}
			#endregion

			#region public methods

			internal void Initialize() 
			{
				Type baseTaskType = BaseTask.GetType();

				PropertyInfo[] properties = baseTaskType.GetProperties();
				foreach (PropertyInfo propertyInfo in properties) 
				{
					InitializeAttribute(propertyInfo);
				}

				// Strict mode fails when any XML attribute matched no viBuildAttributeAttribute
				// property, which catches misspelled attributes.
				if (_unprocessedAttributes.Count > 0 && _strict)
				{
					throw new viJobException(string.Format("Number of unprocessed attributes {0}", _unprocessedAttributes.Count.ToString()));
				}
			}

			#endregion

			#region protected methods
			protected void InitializeAttribute(PropertyInfo propertyInfo) 
			{
				XmlNode attributeNode = null;
				string attributeValue = null;

				//check to see if this is a task attribute
				viBuildAttributeAttribute taskAttribute = (viBuildAttributeAttribute)Attribute.GetCustomAttribute(propertyInfo, typeof(viBuildAttributeAttribute));

				if (null != taskAttribute) 
				{
					//read the attribute value from the build file
					if (null != BaseTaskXml) 
					{
						attributeNode = BaseTaskXml.Attributes[taskAttribute.Name];
					}

					if (null != attributeNode) 
					{
						//mark this item as processed
						UnprocessedAttributes.Remove(attributeNode.Name);
						attributeValue = attributeNode.Value;

						//see if this attribute is deprecated
						if (_strict) 
						{
							ObsoleteAttribute obsoleteAttribute = (ObsoleteAttribute)Attribute.GetCustomAttribute(propertyInfo, typeof(ObsoleteAttribute));
							if (null != obsoleteAttribute) 
							{
								string strWarning = string.Format(
									CultureInfo.InvariantCulture,
									"Attribute '{0}' for <{1} ... /> is deprecated.  {2}",
									taskAttribute.Name, BaseTask, obsoleteAttribute.Message
									);

								//send to the build logger and, based on the attribute setting either
								//just warn, or error in the Attribute Constructor...
								if (obsoleteAttribute.IsError) 
								{
									throw new viJobException(strWarning);
								}
								else 
								{
									viTrace.WriteInfo(strWarning);
								}
							}
						}
					}
					else
					{
						if (taskAttribute.Required)
						{
							throw new viJobException(string.Format("Missing required attribute '{0}' is a required attribute of <{1} ../>.", taskAttribute.Name, ElementName));
						}
					}
				}

				// An attribute absent from the XML leaves attributeValue null, so the property
				// keeps its current value and no setter runs.
				if (attributeValue != null && propertyInfo.CanWrite) 
				{
					//property's type
					Type propertyType = propertyInfo.PropertyType;

					//execute validators on the value to be assigned
					if (_strict)
					{
						try 
						{
							// Validators run only in strict mode and only on the raw value, before
							// variables are substituted.
							object[] validatorAttributes = (viValidatorAttribute[]) Attribute.GetCustomAttributes(propertyInfo, typeof(viValidatorAttribute));

							foreach (viValidatorAttribute validatorAttribute in validatorAttributes)
							{
								viTrace.WriteInfo(string.Format("Validating <{1} {2}='...'> with {0}", 
									validatorAttribute.GetType().Name, BaseTaskXml.Name, attributeNode.Name));
								validatorAttribute.Validate(attributeValue);
							}
						}
						catch (viJobException ex)
						{
							// A validator's viJobException is wrapped with the attribute and
							// element names; other exception types pass through unwrapped.
							throw new viJobException(string.Format("'{0}' is not a valid value for attribute '{1}' of <{2} ... />.", attributeValue, attributeNode.Name, ElementName), ex);
						}
					}


					//create an appropriate attribute setter
					IAttributeSetter attributeSetter = CreateAttributeSetter(propertyType);
 
					//Parse the attribute value for macros
					string[] split = Regex.Split(attributeValue, "\\$\\((\\w+)\\)");

					// Regex.Split keeps the captured name, so "a$(X)b" splits into "a", "X", "b"
					// and each piece is tried as "$(piece)"; pieces that are not variable names
					// find no match and leave the value unchanged.
					foreach (string match in split) 
					{
						string matchPattern = "$(" + match + ")";
						// A job property wins over macro expansion; macros are expanded only
						// outside design time, so at design time an unknown "$(X)" stays as
						// written.
						string matchValue = SubstituteVariable(matchPattern, attributeNode);
						attributeValue = attributeValue.Replace(matchPattern, matchValue);
					}

					//assign the value to the property
					attributeSetter.Set(attributeNode, BaseTask, propertyInfo, attributeValue);
				}
			}

			/// <summary>
			/// Replaces an variable inside a string attribute with a appropriate content.
			/// </summary>
			/// <param name="attributeValue">The variable to replace.</param>
			/// <param name="attributeNode">Node where variable should be replaced or not.</param>
			/// <returns>Value of the variable.</returns>
			private string SubstituteVariable(string attributeValue, XmlNode attributeNode) 
			{
				// The job field is read directly, so the task must have its job set before
				// InitializeXml runs or this throws.
				object value = _baseTask._job.GetProperty(attributeValue);
				if(null != value)
					return (string)value;
				
				// continue to compile time processing of inline variables
				if(!_baseTask._job.DesignTime)
					attributeValue = 
						viMacroHelper.MacroSubstitute(_baseTask._job, attributeValue);
				return attributeValue;			
			}

			#endregion

			#region IAttributeSetter Implementation
			IAttributeSetter CreateAttributeSetter(Type attributeType)
			{
				//check our cache first...
				if (AttributeSetters.ContainsKey(attributeType))
				{
					return (IAttributeSetter) AttributeSetters[attributeType];
				}
				else
				{
					//create a new one
					IAttributeSetter attributeSetter = null;
				
					if (attributeType.IsEnum)
					{
						attributeSetter = new EnumAttributeSetter();
					}
					else
					{
						attributeSetter = new ConvertableAttributeSetter();
					}

					if (null != attributeSetter)
					{
						AttributeSetters.Add(attributeType, attributeSetter);
					}
					return attributeSetter;
				}
			}

			static Hashtable AttributeSetters = new Hashtable();

			#endregion
		}
		#endregion

		#region attribute setters

		private class EnumAttributeSetter : IAttributeSetter
		{
			public EnumAttributeSetter()
			{
			}

			public void Set(XmlNode attributeNode, viBaseTask parent, PropertyInfo property, string value)
			{
				try
				{
					object enumValue = Enum.Parse(property.PropertyType, value);
					property.SetValue(parent, enumValue, BindingFlags.Public | BindingFlags.Instance, null, null, CultureInfo.InvariantCulture);
				}
				catch (ArgumentException ex)
				{
					// In strict mode a value the property can't take fails the load, as a
					// validator's refusal does; otherwise the property keeps its previous value.
					if (parent.Job.Strict)
						throw new viJobException(string.Format("'{0}' is not a valid value for attribute '{1}' of <{2} ... />.", value, attributeNode.Name, parent.ElementName), ex);
				}
			}
		}

		private class ConvertableAttributeSetter : IAttributeSetter
		{
			public ConvertableAttributeSetter()
			{
			}

			public void Set(XmlNode attributeNode, viBaseTask parent, PropertyInfo property, string value)
			{
				try
				{
					// Invariant culture makes "1.5" parse the same on every machine locale.
					object propertyValue = Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture);
					property.SetValue(parent, propertyValue, BindingFlags.Public | BindingFlags.Instance, null, null, CultureInfo.InvariantCulture);
				}
				catch (Exception ex)
				{
					// In strict mode a value the property can't take fails the load, as a
					// validator's refusal does; otherwise the property keeps its previous value.
					if (parent.Job.Strict)
						throw new viJobException(string.Format("'{0}' is not a valid value for attribute '{1}' of <{2} ... />.", value, attributeNode.Name, parent.ElementName), ex);
				}
			}
		}

		private interface IAttributeSetter
		{
			void Set(XmlNode attributeNode, viBaseTask parent, PropertyInfo property, string value);
		}

		#endregion

		#region private members

		private viTask _parent;

		[NonSerialized]
		private XmlNode _xmlNode;

		[NonSerialized]
		private int _id;
		private viJob _job = null;

		#endregion

		#region public members
		private string _name = "";
		#endregion
		#region protected members
		[NonSerialized]
		private List<viTask> _tasks = new List<viTask>();
		#endregion

		/// <summary>
		/// The nested tasks are not serialized; a deserialized task starts with none.
		/// </summary>
		[System.Runtime.Serialization.OnDeserialized]
		private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
		{
			_tasks = new List<viTask>();
		}

		#region public methods
		public viBaseTask()
        {}

		[Browsable(false)]
		public virtual viJob Job
        {
			get{return _job;}
			set{_job = value;}
        }

		public System.Collections.IEnumerator GetEnumerator() 
		{
			return _tasks.GetEnumerator();
		}

		[Browsable(false)]
		[ReadOnly(true)]
		public int Id 
		{
			get { return _id; }
			set { _id = value; }
		}
		[Browsable(false)]
		public int Count
		{
			get { return _tasks.Count; }
		}
		[viTaskAttribute("name"), Category("Common"), Description("Task name used for logging and display purposes.")]
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}
		public void Add(viTask task)
		{
			_tasks.Add(task);
		}
		public void Insert(int index, viTask task)
		{
			_tasks.Insert(index, task);
		}



		public void ToXml(XmlDocument xDoc, XmlNode parentNode, int indent)
		{
			// Children are written one tab deeper than their parent, so the root element of a call
			// with indent 0 gets one tab.
			indent ++;
			//foreach attribute, set the attribute
			//foreach element, create a sub-element

			//create my own task
			viTaskNameAttribute taskName = (viTaskNameAttribute) Attribute.GetCustomAttribute(GetType(), typeof(viTaskNameAttribute));

			// A task type without viTaskNameAttribute throws NullReferenceException here; ToString
			// has the same requirement.
			XmlNode elementNode = xDoc.CreateElement(taskName.Name);

			//persist the task name first
			if ((null != _name) && (_name.Length > 0))
			{
				XmlAttribute tempAttribute = xDoc.CreateAttribute("name");
				tempAttribute.Value = _name;
				elementNode.Attributes.Append(tempAttribute);
			}

			//persist the attributes next
			Type type = GetType();
			PropertyInfo[] properties = type.GetProperties();
			foreach (PropertyInfo propertyInfo in properties) 
			{
				//the name attribute is a special case and gets persisted explicitly
				if (propertyInfo.Name != "name")
					PersistAttribute(propertyInfo, xDoc, elementNode);
			}
			// Each element is preceded by a line break and tabs, and container elements end with a
			// line break and tabs, so the closing tag lines up with its opening tag.
			XmlSignificantWhitespace white1 = xDoc.CreateSignificantWhitespace("\r\n");

			parentNode.AppendChild(white1);
			AddIndentation(xDoc, parentNode, indent);

			//then persist the elements
			parentNode.AppendChild(elementNode);
			// Only containers write child tasks; a non-container's task list is never saved.
			if (Container)
			{
				foreach (viTask task in _tasks)
				{
					task.ToXml(xDoc, elementNode, indent);
				}
				XmlSignificantWhitespace white = xDoc.CreateSignificantWhitespace("\r\n");
				elementNode.AppendChild(white);
				AddIndentation(xDoc, elementNode, indent);
			}
		}

		/// <summary>
		/// Adds 'key value' attribute pair to the passed task node.
		/// </summary>
		/// <param name="propertyInfo"></param>
		/// <param name="xDoc"></param>
		/// <param name="taskNode"></param>
		private void PersistAttribute(PropertyInfo propertyInfo, XmlDocument xDoc, XmlNode taskNode) 
		{
			viBuildAttributeAttribute taskAttribute = (viBuildAttributeAttribute)Attribute.GetCustomAttribute(propertyInfo, typeof(viBuildAttributeAttribute));

			if (null != taskAttribute) 
			{
				XmlAttribute attribute = xDoc.CreateAttribute(taskAttribute.Name);
				object attributeValue = propertyInfo.GetValue(this, null);

				if (attributeValue != null)
				{
					if (attributeValue is bool)
					{
						bool boolValue = (bool)attributeValue;
						// Booleans are written in lower case so they read back the same way they
						// are written in the XML.
						attribute.Value = (boolValue)? "true" : "false" ;
					}
					else
						attribute.Value = attributeValue.ToString();

				}
				else
					attribute.Value = (string)attributeValue;
				taskNode.Attributes.Append(attribute);
			}
		}

		/// <summary>
		/// Adds enough whitespace to the node so it is indented properly.
		/// </summary>
		/// <param name="xDoc"></param>
		/// <param name="parentNode"></param>
		/// <param name="indent"></param>
		private void AddIndentation(XmlDocument xDoc, XmlNode parentNode, int indent) 
		{
			for (int i = 0; i < indent; ++i) 
			{
				XmlSignificantWhitespace white = xDoc.CreateSignificantWhitespace("\t");
				parentNode.AppendChild(white);
			}
		}

		/// <summary>
		/// The search goes depth-first and removes only the first task found with the id; the
		/// return right after RemoveAt keeps the enumerator from being used on the changed list.
		/// </summary>
		public void Remove(int id)
		{
			int index = 0;
			foreach (viTask task in _tasks)
			{
				if (task.Id == id)
				{
					_tasks.RemoveAt(index);
					return;
				}
				else
				{
					// An id that is not found anywhere is ignored.
					task.Remove(id);
				}
				index++;
			}
		}

		#endregion

		#region protected properties
        /// <summary>
		///  the viObject container 
		/// </summary>
		[Browsable(false)]
		public viTask Parent
		{
			get{return _parent;}
			set{_parent = value;}
		}

		[Browsable(false)]
		protected virtual XmlNode XmlNode
		{
			get{return _xmlNode;}
			set{_xmlNode = value;}
		}
		#endregion
		#region public properties
		[Browsable(false)]
		public virtual bool Container
		{
			get{ return false; }
		}
		[Browsable(false)]
		public virtual string ElementName
		{
			get {return GetBaseTaskNameFromType(GetType());}
		}
		#endregion

		#region private methods
		/// <summary>
		/// Given an BaseTask, return the name of the XML element:
		///   that is, the value of the viTaskNameAttribute.Name property
		///   of the passed type.
		/// </summary>
		/// <param name="type">Type to look for the viTaskNameAttribute</param>
		/// <returns>value of the viTaskNameAttribute.Name</returns>
		private static string GetBaseTaskNameFromType(Type type) 
		{
			if (null == type) 
			{
				throw new ArgumentNullException("type");
			}

			viTaskNameAttribute taskAttribute = (viTaskNameAttribute)Attribute.GetCustomAttribute(type, typeof(viTaskNameAttribute));
				
			if (null != taskAttribute) 
			{
				return taskAttribute.Name;
			}

			return null;
		}
		
		#endregion

		#region internal methods
		internal void InitializeXml(XmlNode baseTaskNode, bool strict) 
		{
			// The node is stored before configuring, so it stays set even if configuration throws.
			_xmlNode = baseTaskNode;

			viAttributeConfigurator attributeConfigurator = new viAttributeConfigurator(this, baseTaskNode, strict);

			attributeConfigurator.Initialize();

		}
		#endregion
		public override string ToString()
		{
			
			viTaskNameAttribute taskName = (viTaskNameAttribute) Attribute.GetCustomAttribute(GetType(), typeof(viTaskNameAttribute));
			return taskName.Name + ((_name != null && _name.Length > 0)?" - " + _name:"");
		}
	}
	#endregion
}
