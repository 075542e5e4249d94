/*
 * Loads XML into XElement trees from a file path or from Unity Resources text assets, resolving
 * XInclude elements by inlining the referenced content. The loaders do not throw on load failures:
 * LoadError appends the message to Error, logs it when showError is set, and returns null, which
 * the loaders pass back. The one-argument LoadXML tries the file first with logging off, then
 * Resources with logging on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Xml.Linq;
using System.Linq;
using System.Xml;

public class XmlManager {
    public bool showError = false;

    public XmlManager() {
    }

    public string Error { get; protected set; }


    /// <summary>
    /// Returning null lets callers write return LoadError(msg) in a method that returns XElement.
    /// Error keeps growing until the one-argument LoadXML clears it.
    /// </summary>
    public XElement LoadError(string msg) {
        this.Error += msg + "\n";
        if(showError) {
            Debug.LogError(msg );
        }
        return null;
    }

	/// <summary>
	/// An empty name returns null without touching Error. Example: if grammar.xml is not on disk,
	/// the file attempt's message goes into Error unlogged, and the Resources attempt then runs and
	/// logs only its own failure.
	/// </summary>
	public XElement LoadXML(string file) {
        if(file.Length==0) return null;
        Error = "";
        // Prova prima da file

        showError = false;
		XElement xml = LoadXML(file,false);
        showError= true;
        // Poi da risorse    
        if(xml==null) xml= LoadXML(file,true);
		return xml;
	}

	/// <summary>
	/// Resources mode parses the asset text. File mode loads with whitespace and the base URI kept.
	/// </summary>
	public XElement LoadXML(string file, bool fromResouces) {
        if (file == null) return LoadError("Non posso caricare un file nullo!");

        XElement xml = null;
        if (fromResouces)  {
            TextAsset xmlRes = GetFromResource(file);
            if (xmlRes == null) return LoadError("Non trovo il file "+file);
            try { 
                xml = XElement.Parse(xmlRes.text.Trim());
            }
            catch (Exception exc) {
            	string msg = "LoadXML(" + file + "): ";
            	if (exc != null) msg += exc.Message;
                return LoadError(msg);
            }              
        } 
        else  {
            try {
                xml = XElement.Load(file,LoadOptions.PreserveWhitespace | LoadOptions.SetBaseUri );
            }
            catch (Exception exc) {
            	string msg = "LoadXML(" + file + "): ";
            	if (exc != null) msg += exc.Message;
                return LoadError(msg);
            }
        }    

        string xmlDirName = Path.GetDirectoryName(file);
        xmlDirName=xmlDirName.Replace("\\","//");
		XNamespace ns = xml.Name.Namespace;

		// The first pass finds only elements in the XInclude namespace. Afterwards the loop looks
		// for any element named include, whatever its namespace, and repeats until none remains,
		// so includes inside included content are resolved too.
		IEnumerable<XElement> includedElements = xml.Descendants().Where(
			(XElement el) => el.Name.Namespace == "http://www.w3.org/2001/XInclude");

        XElement includedXml = null;

        while (includedElements.Count() > 0) {
			foreach (XElement includeEl in includedElements) {
                string includedFile;
                if (fromResouces)
                {
                    // In Resources mode, only the file name of href without its extension is used,
                    // looked up at the top level and then under XML/.
                    includedFile = Path.GetFileNameWithoutExtension(includeEl.Attribute("href").Value);
                    TextAsset includedXmlRes = (TextAsset)Resources.Load(includedFile, typeof(TextAsset));
                    if (includedXmlRes == null) includedFile = "XML/" + includedFile;
                    includedXmlRes = (TextAsset)Resources.Load(includedFile, typeof(TextAsset));
                    if (includedXmlRes == null) return LoadError("Non trovo il file " + includedFile);
                    try {
                        includedXml = XElement.Parse(includedXmlRes.text.Trim());
                    }
                    catch (Exception exc) {
                    	string msg = "LoadXML(" + includedFile + "): ";
                    	if (exc != null) msg += exc.Message;
                        return LoadError(msg);
                    }
                }
                else
                {
					// In file mode, href is taken relative to the directory of the including file,
					// or as given when that directory is empty.
					includedFile = xmlDirName.Length == 0 ? includeEl.Attribute("href").Value : xmlDirName + "/" + includeEl.Attribute("href").Value;
                    try
                    {
                        includedXml = XElement.Load(includedFile,LoadOptions.PreserveWhitespace | LoadOptions.SetBaseUri);
                    }
                    catch (Exception exc) {
                    	string msg = "LoadXML(" + includedFile + "): ";
                    	if (exc != null) msg += exc.Message;
                        return LoadError(msg);
                    }
				}
				// Cambio namespace


				foreach (XElement el in includedXml.Descendants()) {
                    // Included elements are moved into the namespace of the including document, so
                    // lookups such as ns + "rule" find them.
                    var xmlns = el.Attribute( "xmlns");
                    if (xmlns != null) xmlns.SetValue(ns.NamespaceName);
					el.Name = ns + el.Name.LocalName;
				}

                // Attributo Xpointer

                XElement itemToInclude = null;
                var xpointer = includeEl.Attribute("xpointer");
                // With xpointer, the children of the element whose id equals its value replace the
                // include. Without it, the children of the included root do. For example,
                // xpointer="cmds" inlines the children of the element with id cmds.
                if (xpointer != null) {
                    itemToInclude = includedXml.DescendantsAndSelf().Where(
                        (XElement el) => el.Attribute("id") != null &&
                        el.Attribute("id").Value == xpointer.Value).FirstOrDefault();

                    if (itemToInclude != null)
                        includeEl.ReplaceWith(itemToInclude.Elements());
                    else {
                        string msg = "LoadXML(" + includedFile + "):";
                        msg += " non trovo l'ID " + xpointer.Value;
                        msg += " nel file " + includeEl.FirstAttribute.Value;
                        return LoadError(msg );
                    }
                }
                else
                    includeEl.ReplaceWith(includedXml.Elements());



            }


            includedElements = xml.Descendants().Where((XElement el) => el.Name.LocalName == "include");
        }

		return xml;
	}

    /// <summary>
    /// Example: Data/grammar.xml is looked up as grammar, then as XML/grammar. The result is null
    /// if neither exists.
    /// </summary>
    public TextAsset GetFromResource(string file)
    {
        file = Path.GetFileNameWithoutExtension(file);

        TextAsset xmlRes = (TextAsset)Resources.Load(file, typeof(TextAsset));
        if (xmlRes == null) {
            file = "XML/" + file;
            xmlRes = (TextAsset)Resources.Load(file, typeof(TextAsset));
        }
        
        return xmlRes;
    }

    /// <summary>
    /// Matches by local name only, so any namespace is accepted. The root itself is checked first.
    /// </summary>
    public XElement getElementFromRoot(XElement rootElement, string elementName) {
        return rootElement.DescendantsAndSelf().Where((XElement el) => el.Name.LocalName == elementName).FirstOrDefault();
    }

    /// <summary>
    /// Returns the element's text content, or null when no element has that name.
    /// </summary>
    public string getFileFromElement(XElement rootElement, string elementName) {
        XElement element = getElementFromRoot(rootElement, elementName);
        if (element != null) return element.Value;
        return null;
    }

	/// <summary>
	/// The argument is parsed as XML text, not opened as a path. For a root element named Stuff,
	/// its Content child is replaced by an empty element named ContentStuff.
	/// </summary>
	public void UpdateXml(string file) {
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml(file);
		foreach(XmlNode stuff in doc.SelectNodes(@"Stuff")) {
			var content = stuff.SelectSingleNode("Content");
			var textElem = doc.CreateElement(content.Name + stuff.Name);
			stuff.InsertBefore(textElem, content);
			stuff.RemoveChild(content);
		}
	}

}
