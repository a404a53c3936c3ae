/*
 * Declares XML persistence: save a string dictionary to a path, load a document, extract an
 * element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace RJ_Academic_Situation
{
    internal interface IXmlHelper
    {
        void SaveToXml(String path, Dictionary<string, string> dic);

        XDocument ReadFromXml(String path);

        XElement ReadFromXml(XDocument document);
 

    }
}
