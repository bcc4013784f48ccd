/*
 * Rewrites XML table-definition files in place. Main runs PrepareSync over two template
 * directories, which loads each top-level .xml file, adjusts the isUnique, uniqueLabel and syncKey
 * attributes on table fields in three passes, and saves the file back to the same path.
 * DeleteDuplicates removes rows of one table whose second el value repeats an earlier row.
 * SearchAllTables writes a report of editable tables that carry none of those three attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace DelCodeDuplicates
{
    class Program
    {
        /// <summary>
        /// Keeps the first row for each distinct value of the second el child and removes later
        /// rows with that value, then overwrites the source file; for rows valued A, B, A, A the
        /// last two rows go.
        /// </summary>
        private static void DeleteDuplicates()
        {
            var strings = new List<string>();
            var elements = new List<XElement>();
            var doc = XDocument.Load(@"C:\Source\Outlays\Outlays\Outlays\MainData\Spr_Main.xml");
            // Looks only in the first tables element and takes the data child of the table whose
            // id attribute is FCR.
            var data = doc.Root.Elements("tables").First().Elements("table").FirstOrDefault(table => table.Attribute("id").Value == "FCR").Element("data");
            if (data != null)
            {
                foreach (var element in data.Elements("row"))
                {
                    // ElementAt is zero-based, so index 1 is the second el child of the row.
                    var value = element.Elements("el").ElementAt(1).Value;
                    if (strings.Contains(value))
                    {
                        elements.Add(element);
                    }
                    else
                    {
                        strings.Add(value);
                    }
                }
            }

            // Removal happens after the scan because removing elements while enumerating
            // data.Elements would disturb that lazy enumeration.
            foreach (var element in elements)
            {
                element.Remove();
            }

            doc.Save(@"C:\Source\Outlays\Outlays\Outlays\MainData\Spr_Main.xml");
        }

        /// <summary>
        /// For each top-level .xml file, lists its name and then, indented by a tab, the ids of
        /// tables where no field or sourcefield child has a syncKey, uniqueLabel or isUnique
        /// attribute and readonly is absent or "false".
        /// </summary>
        private static void SearchAllTables(string fullPath)
        {
            var text = new StringBuilder();

            var dir = new DirectoryInfo(fullPath);
            var files = dir.GetFiles("*.xml", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                text.AppendLine(file.Name);
                var doc = XDocument.Load(file.FullName);
                var tables = doc.Root.Elements("tables").First().Elements("table").Where(table => !table.Element("fields").Elements("field").Any(field => field.Attributes().Any(attr => attr.Name.LocalName == "syncKey" || attr.Name.LocalName == "uniqueLabel" || attr.Name.LocalName == "isUnique")) && !table.Element("fields").Elements("sourcefield").Any(field => field.Attributes().Any(attr => attr.Name.LocalName == "syncKey" || attr.Name.LocalName == "uniqueLabel" || attr.Name.LocalName == "isUnique")));
                foreach (var table in tables.Where(table => table.Attribute("readonly") == null || table.Attribute("readonly").Value == "false"))
                {
                    text.AppendLine("\t" + table.Attribute("id").Value);
                }
            }
            
            // The false argument overwrites the report, so each run replaces the previous result.
            using (var sw = new StreamWriter(@"C:\tmp\result.txt", false))
            {
                sw.WriteLine(text.ToString());
            }
        }

        private static void PrepareSync(string fullPath)
        {
            var dir = new DirectoryInfo(fullPath);
            var files = dir.GetFiles("*.xml", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                var doc = XDocument.Load(file.FullName);
                // Selects tables having a field child with more than one of the three attributes;
                // a field with both isUnique and uniqueLabel counts 2 and qualifies, one with only
                // syncKey does not. Elements() takes every child of fields, not just field.
                var tables = doc.Root.Elements("tables").First().Elements("table").Where(table => table.Element("fields").Elements().Count(field => field.Attributes("isUnique").Count() + field.Attributes("uniqueLabel").Count() + field.Attributes("syncKey").Count() > 1) > 0);
                foreach (var table in tables)
                {
                    // These Where queries are lazy, so every later Any or Count re-reads the
                    // current attributes, including removals made earlier in this loop.
                    var attributes = table.Element("fields").Elements().Where(field => field.Attribute("uniqueLabel") != null);
                    var attributesKey = table.Element("fields").Elements().Where(field => field.Attribute("syncKey") != null);
                    var attributesUnique = table.Element("fields").Elements().Where(field => field.Attribute("isUnique") != null);
                    // When a table has any uniqueLabel field together with any syncKey field,
                    // every syncKey attribute in it is dropped.
                    if (attributes != null && attributes.Any() && attributesKey != null && attributesKey.Any())
                    {
                        foreach (var field in attributesKey)
                        {
                            field.Attribute("syncKey").Remove();
                        }
                    }

                    attributes = table.Element("fields").Elements().Where(field => field.Attribute("uniqueLabel") != null);
                    // With exactly one uniqueLabel field and exactly one isUnique field, the label
                    // is removed.
                    if (attributes != null && attributes.Count() == 1 && attributesUnique != null && attributesUnique.Count() == 1)
                    {
                        foreach (var field in attributes)
                        {
                            field.Attribute("uniqueLabel").Remove();
                        }
                    }

                    attributes = table.Element("fields").Elements().Where(field => field.Attribute("uniqueLabel") != null);
                    attributesUnique = table.Element("fields").Elements().Where(field => field.Attribute("isUnique") != null);
                    // A single uniqueLabel field in a table with no isUnique field is converted:
                    // the label is replaced by isUnique="true", the text form of the bool.
                    if (attributes != null && attributes.Count() == 1)
                    {
                        if (attributesUnique == null || !attributesUnique.Any())
                        {
                            foreach (var field in attributes)
                            {
                                var attribute = new XAttribute("isUnique", true);
                                field.Attribute("uniqueLabel").Remove();
                                field.Add(attribute);
                            }
                        }
                    }
                }

                // Second pass over every table with a field holding a uniqueLabel, including
                // tables the first pass skipped, applying the same two rules again.
                tables = doc.Root.Elements("tables").First().Elements("table").Where(table => table.Element("fields").Elements().Count(field => field.Attributes("uniqueLabel").Count() == 1) > 0);
                foreach (var table in tables)
                {
                    var attributes = table.Element("fields").Elements().Where(field => field.Attribute("uniqueLabel") != null);
                    var attributesUnique = table.Element("fields").Elements().Where(field => field.Attribute("isUnique") != null);
                    if (attributes != null && attributes.Count() == 1 && attributesUnique != null && attributesUnique.Count() == 1)
                    {
                        foreach (var field in attributes)
                        {
                            field.Attribute("uniqueLabel").Remove();
                        }
                    }

                    attributes = table.Element("fields").Elements().Where(field => field.Attribute("uniqueLabel") != null);
                    attributesUnique = table.Element("fields").Elements().Where(field => field.Attribute("isUnique") != null);
                    if (attributes != null && attributes.Count() == 1)
                    {
                        if (attributesUnique == null || !attributesUnique.Any())
                        {
                            foreach (var field in attributes)
                            {
                                var attribute = new XAttribute("isUnique", true);
                                field.Attribute("uniqueLabel").Remove();
                                field.Add(attribute);
                            }
                        }
                    }
                }

                // Third pass: tables with no readonly attribute at all that have a field named
                // istotal, compared in lower case.
                tables = doc.Root.Elements("tables").First().Elements("table").Where(table => table.Attribute("readonly") == null && table.Element("fields").Elements("field").Any(field => field.Attribute("name").Value.ToLower() == "istotal"));
                foreach (var table in tables)
                {
                    var field = table.Element("fields").Elements("field").FirstOrDefault(f => f.Attribute("name").Value.ToLower() == "istotal");
                    // One XAttribute instance serves both fields; when it already has a parent,
                    // Add attaches a copy, so each field gets its own syncKey.
                    var attribute = new XAttribute("syncKey", true);
                    if (field != null && field.Attribute("syncKey") == null)
                    {
                        field.Add(attribute);
                    }

                    // strkey gets syncKey only inside tables that also have an istotal field, and
                    // only if it lacks one.
                    var fieldKey = table.Element("fields").Elements("field").FirstOrDefault(f => f.Attribute("name").Value.ToLower() == "strkey");
                    if (fieldKey != null && fieldKey.Attribute("syncKey") == null)
                    {
                        fieldKey.Add(attribute);
                    }
                }
                // save file
                doc.Save(file.FullName);
            }
        }

        static void Main(string[] args)
        {
            // Only .xml files directly in each directory are processed, one directory after the
            // other.
            PrepareSync(@"C:\Source\OBAS_1_5\Evtavan 2017\SBR-2017\SBR-2017\Templates");
            PrepareSync(@"C:\Source\OBAS_1_5\Evtavan 2017\SBR-2017\SBR-2017\Templates_S");
        }
    }
}
