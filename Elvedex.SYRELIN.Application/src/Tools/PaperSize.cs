/*
 * Reads a print queue's capabilities XML and turns each option of its PageMediaSize feature into a
 * PaperSize with a key, a display name and a size in device-independent units. ParsePaperSizeXml
 * finds the feature element and passes its subtree to ProcessAllPaperSizes, which passes each
 * psf:Option subtree to ProcessPaperSize. ProcessPaperSize uses ProcessPaperValue to take the text
 * of the first psf:Value under a property. Sizes read from the XML are divided by 1000 before the
 * constructor converts millimetres to DIPs and builds the matching PageMediaSize.
 */
using System;
using System.Collections.Generic;
using System.Printing;
using System.Xml;
using Elvedex.SYRELIN.WpfTools.Helpers;

namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Содержит данные о размере страницы	
    /// </summary>
    public class PaperSize
    {
        /// <summary>
        /// Element and attribute names are compared as literal prefixed strings, so they match only
        /// if the XML uses the psf and psk prefixes exactly as written here.
        /// </summary>
        private const string FeatureNode = "psf:Feature";
        private const string PaperSizeAttribute = "psk:PageMediaSize"; 
        /// <summary>
        /// Тип Xml узла содержащий информацию о определенном размере бумаги
        /// </summary>
        private const string PaperOptionNode = "psf:Option";
        private const string ScoredPropertyNode = "psf:ScoredProperty";
        private const string WidthAttribute = "psk:MediaSizeWidth";
        private const string HeightAttribute = "psk:MediaSizeHeight";
        private const string ValueNode = "psf:Value";
        private const string PropertNode = "psf:Property";
        private const string DisplayNameAttribute = "psk:DisplayName";
        private const string NameAttribute = "name";

        /// <summary>
        /// Получает класс размера бумаги
        /// </summary>	
        public PageMediaSize PageMediaSize { get; private set; }

        /// <summary>
        /// Получает ключ размера бумаги
        /// </summary>	
        public string Key { get; private set; }

        /// <summary>
        /// Получает размер бумаги для отображения
        /// </summary>	
        public string DisplayName { get; private set; }

        /// <summary>
        /// Получает ширину бумаги, dip
        /// </summary>	
        public double Width { get; private set; }

        /// <summary>
        /// Получает высоту бумаги, dip
        /// </summary>	
        public double Height { get; private set; }

        /// <summary>
        /// Инициализирует новый экземпляр	
        /// </summary>
        /// <param name="paperKey">Ключ, формата бумаги</param>
        /// <param name="paperDisplayName">Название формата, для отображения</param>
        /// <param name="paperWidth">Ширина, в миллиметрах</param>
        /// <param name="paperHeight">Высота, в миллиметрах</param>
        public PaperSize(string paperKey, string paperDisplayName, double paperWidth, double paperHeight)
        {
            Key = paperKey;
            DisplayName = paperDisplayName;
            // Millimetres are converted to device-independent units (1/96 inch). For example, 210 mm
            // gives 210 / 25.4 * 96 ≈ 793.7.
            const double inchInMM = 25.4;
            const double dpi = 96;
            Width = paperWidth / inchInMM * dpi;
            Height = paperHeight / inchInMM * dpi;
            // PageMediaSize receives the converted DIP values, not millimetres.
            PageMediaSize = new PageMediaSize(Width, Height);
        }

        /// <summary>
        /// Парсит Xml строку для получения информации о доступных форматах бумаги
        /// </summary>	
        /// <returns>Список доступных размеров бумаги</returns>
        public static List<PaperSize> ParsePaperSizeXml(PrintQueue printQueue)
        {
            var paperSizes = new List<PaperSize>();

            // The capabilities stream is disposed when parsing ends.
            using (var stream = printQueue.GetPrintCapabilitiesAsXml())
            {
                var xmlReader = new XmlTextReader(stream);
                // With no resolver, the reader does not fetch external DTDs or entities that the
                // document references.
                xmlReader.XmlResolver = null;
                while (xmlReader.Read())
                {
                    // Matches a psf:Feature element that has exactly one attribute, with its name
                    // equal to psk:PageMediaSize. If several elements match, the list from the
                    // last one is kept; if none match, the empty list is returned.
                    if (xmlReader.NodeType == XmlNodeType.Element
                        && xmlReader.Name == FeatureNode
                        && xmlReader.AttributeCount == 1
                        && xmlReader.GetAttribute(NameAttribute) == PaperSizeAttribute)
                    {
                        // ReadSubtree keeps ProcessAllPaperSizes within this feature's
                        // descendants.
                        paperSizes = ProcessAllPaperSizes(xmlReader.ReadSubtree());
                    }
                }
            }

            return paperSizes;
        }

        /// <summary>
        /// Обрабатывает все возможные размеры бумаги
        /// </summary>
        private static List<PaperSize> ProcessAllPaperSizes(XmlReader paperSizeXmlString)
        {
            var paperOptions = new List<PaperSize>();

            while (paperSizeXmlString.Read())
            {
                if (paperSizeXmlString.NodeType == XmlNodeType.Element
                    && paperSizeXmlString.Name == PaperOptionNode)
                {
                    // The option's name attribute becomes Key, and Key is null if the option has
                    // no such attribute.
                    var currentPaperKey = paperSizeXmlString.GetAttribute(NameAttribute);
                    // Every option becomes an entry, so an option without width or height data
                    // gets 0 for that side.
                    paperOptions.Add(ProcessPaperSize(currentPaperKey, paperSizeXmlString.ReadSubtree()));
                }
            }

            return paperOptions;
        }

        /// <summary>
        /// Обрабатывает один размер бумаги
        /// </summary>
        private static PaperSize ProcessPaperSize(string currentPaperKey, XmlReader paperSizeXmlString)
        {
            double width = 0;
            double height = 0;
            var displayName = string.Empty;

            while (paperSizeXmlString.Read())
            {
                if (paperSizeXmlString.NodeType == XmlNodeType.Element)
                {
                    switch (paperSizeXmlString.Name)
                    {
                        // Inside this switch, continue moves to the next node of the while loop,
                        // so a skipped property leaves width, height and displayName unchanged.
                        case ScoredPropertyNode:
                            // Only ScoredProperty elements with exactly one attribute, named
                            // MediaSizeWidth or MediaSizeHeight, set a dimension.
                            if (paperSizeXmlString.AttributeCount != 1)
                            {
                                continue;
                            }

                            var value = paperSizeXmlString.GetAttribute(NameAttribute);
                            if (value == null)
                            {
                                continue;
                            }

                            switch (value)
                            {
                                case WidthAttribute:
                                    var widthString = ProcessPaperValue(paperSizeXmlString.ReadSubtree());
                                    if (string.IsNullOrEmpty(widthString))
                                    {
                                        continue;
                                    }

                                    width = Convert.ToDouble(widthString) / 1000;

                                    break;
                                case HeightAttribute:
                                    var heightString = ProcessPaperValue(paperSizeXmlString.ReadSubtree());
                                    if (string.IsNullOrEmpty(heightString))
                                    {
                                        continue;
                                    }

                                    height = Convert.ToDouble(heightString) / 1000;

                                    break;
                            }

                            break;
                        case PropertNode:
                            if (paperSizeXmlString.AttributeCount == 1
                                && paperSizeXmlString.GetAttribute(NameAttribute) == DisplayNameAttribute)
                            {
                                // displayName stays empty when the option has no psk:DisplayName
                                // property.
                                displayName = ProcessPaperValue(paperSizeXmlString.ReadSubtree());
                            }

                            break;
                    }
                }
            }

            return new PaperSize(currentPaperKey, displayName, width, height);
        }

        private static string ProcessPaperValue(XmlReader valueXmlString)
        {
            while (valueXmlString.Read())
            {
                if (valueXmlString.NodeType == XmlNodeType.Element
                    && valueXmlString.Name == ValueNode)
                {
                    // Returns the trimmed text of the first psf:Value element in the subtree and
                    // reads no further.
                    return valueXmlString.ReadElementContentAsString().Trim();
                }
            }

            // No psf:Value was found, and callers treat the empty result as a missing property.
            return string.Empty;
        }
    }
}
