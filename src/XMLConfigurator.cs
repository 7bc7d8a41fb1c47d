/*
 * Configures components on the same GameObject from one XML node when Awake runs. XMLConfigPath
 * holds a document path and an XPath joined by ".xml". The document comes from XMLCache, the node
 * is selected, and PopulateFromNode applies the node's attributes and then its child elements.
 * Attribute and child names take the form Component.member: attribute text is converted to the
 * member's type, while child elements are deserialized with XmlSerializer into fields. Missing
 * types, components, members or nodes are skipped, and they are logged only when DebugLogging is
 * on.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class XMLConfigurator : MonoBehaviour
{
	private static bool DebugLogging = false;

    public string XMLConfigPath;
    private bool _Awaken = false;
    public bool Awaken { get { return _Awaken; } }
    
    static void Log(string s)
    {
		if(DebugLogging)
			Debug.Log(s);
    }
        
    void Awake()
    {
        // Configuration is skipped once Awaken reports true.
        if (this.Awaken)
            return;
        
        // Load Xml document
        string[] splitXMLConfigPath = this.XMLConfigPath.Split(new string[] { ".xml" }, StringSplitOptions.None);
        Log("splitXMLConfigPath.Length: " + splitXMLConfigPath.Length);
            
        // For example, "Config/Units.xml/Root/Unit" splits into "Config/Units", passed to XMLCache
        // without the extension, and the XPath "/Root/Unit". A path without ".xml", or with it
        // more than once, gives a length other than 2, and nothing is loaded.
        if (splitXMLConfigPath.Length == 2)
        {
            string xmlDocumentPath = splitXMLConfigPath[0];
            Log("xmlDocumentPath: " + xmlDocumentPath);
            
            XmlDocument xmlDocument = XMLCache.GetXMLDocument(xmlDocumentPath);
            
            if(xmlDocument != null)
            {
                Log("xmlDocument: " + xmlDocument.ToString());
            
                string xPath = splitXMLConfigPath[1];
                Log("xPath: " + xPath);
            
                XmlNode node = xmlDocument.SelectSingleNode(xPath);
                if (node != null)
                {
                    this.PopulateFromNode(node);
                }
				else
				{
					Log("Failed to find node by: " + xPath);
				}
			}
			else
			{
				Log("Failed to load xmlDocument");
			}
        }
    }
    
    /// <summary>
    /// FormatterConverter.Convert goes through Convert.ChangeType with the invariant culture, so
    /// string values convert to primitives such as int, float or bool. A target type it cannot
    /// convert to raises an exception.
    /// </summary>
    public static object ConvertToType(object value, Type t)
    {
        FormatterConverter fc = new FormatterConverter();
        return fc.Convert(value, t);
    }
    
    /// <summary>
    /// Looks up componentName in the executing assembly first, then as a UnityEngine type, so
    /// "Light" resolves to UnityEngine.Light. A public field is preferred over a property with the
    /// same name.
    /// </summary>
    public virtual void PopulateFieldFromAttribute(string componentName, string fieldName, XmlNode attribute)
    {
        // Get Assembly
        Assembly assembly = Assembly.GetExecutingAssembly();
        
        // Get type
        Type type = assembly.GetType(componentName);
        if (type == null)
        {
            assembly = Assembly.GetAssembly(typeof(UnityEngine.Object));
            type = assembly.GetType("UnityEngine." + componentName);
            Log("assembly: " + assembly.ToString());
        }
    
        if(type != null)
        {
            // Get component
            Component[] components = this.GetComponents(type);
            
            // Exactly one component of that type must be on this object; with none or several,
            // nothing is set.
            if (components.Length == 1)
            {
                Component component = components[0];
            
                FieldInfo fieldInfo = type.GetField(fieldName);
            
                if(fieldInfo != null)
                {
                    Log("fieldInfo.FieldType: " + fieldInfo.FieldType.ToString());
                    object value = ConvertToType(attribute.Value, fieldInfo.FieldType);
                
                    if (value != null)
                        fieldInfo.SetValue(component, value);
                }
                else
                {
                    PropertyInfo propertyInfo = type.GetProperty(fieldName);
                
                    if (propertyInfo != null)
                    {
                        Log("propertyInfo.PropertyType: " + propertyInfo.PropertyType.ToString());
                        object value = ConvertToType(attribute.Value, propertyInfo.PropertyType);
                    
                        if (value != null)
                            propertyInfo.SetValue(component, value, null);
                    }
                    else
                    {
                        Log("field/property " + fieldName + " not found");
                    }
                }
            }
            else
            {
                Log("component " + type.ToString() + " not found");
            }
        }
        else
        {
            Log("type " + componentName + " not found");
        }
    }
    
    public virtual void PopulateFromAttributes(XmlNode node)
    {
        foreach (XmlNode attribute in node.Attributes)
        {
            Log("attribute: " + attribute.Name);
            
            // Parse attribute name for component name and field/property 
            string[] splitAttributeName = attribute.Name.Split('.');
            
            if (splitAttributeName.Length == 2)
            {
                string componentName = splitAttributeName[0];
                string fieldName = splitAttributeName[1];
                
                Log("componentName: " + componentName);
                Log("fieldName: " + fieldName);
                
                this.PopulateFieldFromAttribute(componentName, fieldName, attribute);
            }
        }
    }
    
    public static object DeserializeFromNode(XmlNode node, System.Type t)
    {
        // The root element is named after the node, so XmlSerializer accepts the node's own tag,
        // for example a Component.field element, as the root of type t.
        XmlSerializer serializer = new XmlSerializer(t, new XmlRootAttribute(node.Name));
        MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(node.OuterXml));
        object result = serializer.Deserialize(stream);
        Log("result: " + result.ToString());
        return result;
    }
    
    /// <summary>
    /// Unlike the attribute path, this searches only the executing assembly and public fields, and
    /// it logs nothing when a lookup fails.
    /// </summary>
    public virtual void PopulateFieldFromChildNode(string componentName, string fieldName, XmlNode child)
    {
        // Get Assembly
        Assembly assembly = Assembly.GetExecutingAssembly();
        
        // Get type
        Type type = assembly.GetType(componentName);
    
        if(type != null)
        {
            // Get component
            Component[] components = this.GetComponents(type);
            
            if (components.Length == 1)
            {
                Component component = components[0];
            
                FieldInfo fieldInfo = type.GetField(fieldName);
            
                if(fieldInfo != null)
                {
                    Log("fieldInfo.FieldType: " + fieldInfo.FieldType.ToString());
                    object result = DeserializeFromNode(child, fieldInfo.FieldType);
                    
                    if (result != null)
                        fieldInfo.SetValue(component, result);
                }
            }
        }
    }
    
    public virtual void PopulateFromChildNodes(XmlNode node)
    {
        foreach (XmlNode child in node.ChildNodes)
        {
            Log("child: " + child.Name);
            
            // Parse child name for component name and field/property 
            string[] splitChildName = child.Name.Split('.');
            
            if (splitChildName.Length == 2)
            {
                string componentName = splitChildName[0];
                string fieldName = splitChildName[1];
                
                Log("componentName: " + componentName);
                Log("fieldName: " + fieldName);
                
                this.PopulateFieldFromChildNode(componentName, fieldName, child);
            }
        }
    }

	/// <summary>
	/// Attributes are applied before child nodes, so a child element that targets the same field
	/// overwrites the value set from the attribute.
	/// </summary>
	public virtual void PopulateFromNode(XmlNode node)
	{
		Log("node: " + node.ToString());
		this.PopulateFromAttributes(node);
        this.PopulateFromChildNodes(node);
	}
}
