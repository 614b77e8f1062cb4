/*
 * Maps an ordered list of fields onto ';'- or tab-separated text files in the windows-1251 code
 * page, and onto properties or methods of an object reached by reflection. AddField registers the
 * fields first, and their order sets the column order for every read and write. It also sets the
 * index order of the values passed to SetPropertyAndInvokeMethod. Writers end each value with ';',
 * and readers try ';' and then tab, so each line carries one extra empty last column. A Row read
 * by LoadCSV can then be passed to SetPropertyAndInvokeMethod.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Text;

namespace PelteRa
{
    public class ScaleData
    {
        /// <summary>
        /// Thrown when a line's column count or the header names do not match the registered
        /// fields; readers treat it like any other failure of a delimiter pass.
        /// </summary>
        public class LoadCsvException : Exception
        {
            public LoadCsvException(String str)
                : base(str)
            { }
        }

        /// <summary>
        /// Property mode and nine sample rows are the defaults.
        /// </summary>
        public ScaleData()
        {
            UseProperty = true;
            SampleCount = 9;
        }

        public class Field
        {
            public string name;
            public string desription;
            public string sampleValue;
            /// <summary>
            /// Read only in the method mode of SetPropertyAndInvokeMethod; null when the field was
            /// added without a type.
            /// </summary>
            public Type type;
        }

        public class Row
        {
            /// <summary>
            /// One value per registered field, in field order, without the trailing empty column.
            /// </summary>
            public string[] fieldValue;
        }

        /// <summary>
        /// When true, SetPropertyAndInvokeMethod sets properties and then calls a parameterless
        /// method; when false, it passes the values as typed method arguments.
        /// </summary>
        public bool UseProperty
        {
            get;
            set;
        }

        /// <summary>
        /// Number of rows SaveSampleCSV writes, numbered from 1.
        /// </summary>
        public uint SampleCount
        {
            get;
            set;
        }
        // разделитель полей в csv
        // в начале делитель ';', если не найден то '\t'
        char[] symbolSplit = new char[] { ';', '\t', };

        /// <summary>
        /// Index f of any row or values array refers to fields[f].
        /// </summary>
        List<Field> fields = new List<Field>();

        public void AddField(string name, string desription, string sampleValue)
        {
            AddField(name, desription, sampleValue, null);
        }

        /// <summary>
        /// Both delimiters in the description become '_', so the stored text equals the header cell
        /// that SaveCSV writes and CheckTemplateCSV compares; "Price;Cost" is kept as "Price_Cost".
        /// </summary>
        public void AddField(string name, string desription, string sampleValue, Type type)
        {
            Field nf = new Field();
            string newDesription = desription;
            for (int i = 0; i < symbolSplit.Length; i++)
                newDesription = newDesription.Replace(symbolSplit[i], '_');

            nf.desription = newDesription;
            nf.name = name;
            nf.sampleValue = sampleValue;
            nf.type = type;
            fields.Add(nf);
        }

        public Field GetField(int index)
        {
            return fields[index];
        }

        /// <summary>
        /// Checks only the header line, reopening the file on each pass: ';' first, then tab. It
        /// returns after the first pass that succeeds and rethrows the tab pass's exception if both
        /// fail.
        /// </summary>
        public void CheckTemplateCSV(string filename)
        {
            for (int i = 0; i < symbolSplit.Length; i++)
            {
                try
                {
                    using (StreamReader sr = new StreamReader(File.OpenRead(filename), Encoding.GetEncoding(1251)))
                    {
                        // прочитать имена полей в csv
                        string header = sr.ReadLine();
                        // An empty or missing header throws here, which counts as a failed pass.
                        // Appending the delimiter makes "A;B" and "A;B;" both split into A, B and
                        // an empty last part, hence the expected count of fields plus one.
                        if (header[header.Length - 1] != symbolSplit[i]) header += symbolSplit[i];
                        string[] fieldsInFile = header.Split(new char[] { symbolSplit[i] });
                        // число полей в файле и шаблоне не совпадает
                        
                        if (fieldsInFile.Length != (fields.Count + 1))
                            throw new LoadCsvException("Неверное кол-во полей");
                        
                            
                        // проверяем все имена полей
                        for (int f = 0; f < fields.Count; f++)
                        {
                            // название поля не совпадает
                            if (fieldsInFile[f] != fields[f].desription)
                            {
                                // Header names must equal the stored descriptions exactly, case
                                // and spaces included, in registration order.
                                throw new LoadCsvException("Название полей в файле данных не совпадает с названием полей в шаблоне.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, not only LoadCsvException, moves on to the next delimiter;
                    // only the last pass lets it escape.
                    if (i == (symbolSplit.Length - 1))
                        throw ex;
                    else
                        continue;
                }
                return;
            }
        }

        /// <summary>
        /// The header line is read but not checked; CheckTemplateCSV does that. Reading stops at
        /// end of file or at the first empty line, so rows after a blank line are ignored.
        /// </summary>
        public List<Row> LoadCSV(string filename)
        {
            for (int i = 0; i < symbolSplit.Length; i++)
            {
                try
                {
                    // Built anew on each pass, so rows from a failed ';' pass do not carry into
                    // the tab pass.
                    List<Row> rows = new List<Row>();
                    using (StreamReader sr = new StreamReader(File.OpenRead(filename), Encoding.GetEncoding("windows-1251")))
                    {
                        // прочитать имена полей в csv
                        string HeaderCSV = sr.ReadLine();

                        string s;
                        while (true)
                        {
                            // прочитать строку из файла
                            s = sr.ReadLine();
                            if ((s == null) || (s.Length == 0))
                            {
                                break;
                            }

                            // create row
                            Row row = new Row();

                            // Only the delimiter of this pass is appended and split on, so a
                            // value may hold the other delimiter.
                            if (s[s.Length - 1] != symbolSplit[i]) s += symbolSplit[i];

                            // split string
                            string[] strSplit = s.Split(new char[] { symbolSplit[i] });

                            // число полей в файле и шаблоне не совпадает
                            if (strSplit.Length != (fields.Count + 1))
                                throw new LoadCsvException("Неверное кол-во полей");

                            // заполнить поля строки
                            row.fieldValue = new String[fields.Count];
                            // Only the first fields.Count parts are kept. With two fields, "5;abc"
                            // becomes "5;abc;" and splits into "5", "abc" and "", and the row
                            // holds "5" and "abc".
                            for (int f = 0; f < fields.Count; f++)
                            {
                                row.fieldValue[f] = strSplit[f];
                            }
                            rows.Add(row);
                        }
                    }
                    // One line with the wrong count fails the whole pass, so a file mixing both
                    // delimiters fails on both passes.
                    return rows;
                }
                catch (Exception ex)
                {
                    if (i == (symbolSplit.Length - 1))
                        throw ex;
                    else
                        continue;
                }
            }
            return null;
        }

        /// <summary>
        /// Always writes with ';', and any ';' or tab in a description or value becomes '_' so
        /// LoadCSV reads the same column count back. Each row needs at least fields.Count values.
        /// FileMode.Create replaces an existing file.
        /// </summary>
        public void SaveCSV(string filename, List<Row> rows)
        {
            FileStream fs = System.IO.File.Open(filename, FileMode.Create);
            using (StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding(1251)))
            {
                // write name field
                foreach (Field f in fields)
                {
                    string str = f.desription;
                    for (int i = 0; i < symbolSplit.Length; i++)
                        str = str.Replace(symbolSplit[i], '_');
                    sw.Write(str);
                    // The delimiter after the last column produces the extra empty part the
                    // readers expect.
                    sw.Write(symbolSplit[0]);
                }
                sw.WriteLine();

                // write fields
                for (int r = 0; r < rows.Count; r++)
                {
                    for (int f = 0; f < fields.Count; f++)
                    {
                        string str = rows[r].fieldValue[f];
                        for (int i = 0; i < symbolSplit.Length; i++)
                            str = str.Replace(symbolSplit[i], '_');
                        sw.Write(str);
                        sw.Write(symbolSplit[0]);
                    }

                    sw.WriteLine();
                }

            }

        }

        /// <summary>
        /// Writes the same header as SaveCSV, then SampleCount rows built from each field's sample
        /// value with "%i" replaced by the row number. With the default of 9, a sample value of
        /// "Item%i" gives Item1 to Item9.
        /// </summary>
        public void SaveSampleCSV(string filename)
        {
            FileStream fs = System.IO.File.Open(filename, FileMode.Create);
            using (StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding(1251)))
            {
                // write name field
                foreach (Field f in fields)
                {
                    string str = f.desription;
                    for (int i = 0; i < symbolSplit.Length; i++)
                        str = str.Replace(symbolSplit[i], '_');
                    sw.Write(str);
                    sw.Write(symbolSplit[0]);
                }
                sw.WriteLine();

                // write fields
                for (int r = 1; r < SampleCount + 1; r++)
                {
                    foreach (Field f in fields)
                    {
                        string str = f.sampleValue.Replace("%i", r.ToString());
                        for (int i = 0; i < symbolSplit.Length; i++)
                            str = str.Replace(symbolSplit[i], '_');
                        sw.Write(str);
                        sw.Write(symbolSplit[0]);
                    }

                    sw.WriteLine();
                }
            }
        }

        /// <summary>
        /// values is indexed by field position, so it needs at least fields.Count entries, as a Row
        /// from LoadCSV has. Member names must match exactly.
        /// </summary>
        public void SetPropertyAndInvokeMethod(object scale, string MethodName, string[] values)
        {
            Type type = scale.GetType();

            // property
            if (UseProperty)
            {
                // Each field's name must equal a public property name, or an exception stops the
                // call before the method runs. Properties already set for earlier fields stay set.
                PropertyInfo[] propertys = type.GetProperties();
                for (int i = 0; i < fields.Count; i++)
                {

                    string value = values[i];

                    // find property
                    bool findprop = false;

                    foreach (PropertyInfo p in propertys)
                    {
                        if (p.Name == fields[i].name)
                        {
                            findprop = true;

                            try
                            {
                                // The raw string is tried first. If SetValue rejects it, the value
                                // is parsed as int and then as uint, and the last failure
                                // propagates; "-5" on an int property fails as a string and
                                // succeeds as int.
                                p.SetValue(scale, value, null);
                            }
                            catch
                            {
                                try
                                {
                                    p.SetValue(scale, int.Parse(value), null);
                                }
                                catch
                                {
                                    p.SetValue(scale, uint.Parse(value), null);
                                }
                            }
                            break;
                        }
                    }

                    // property not found
                    if (findprop == false) throw new Exception("No find prop");
                }

                // call method
                type.GetMethod(MethodName).Invoke(scale, new object[] { });
            }
            // else method
            else
            {
                // Each value is converted by its field's declared type. A field with no type, or a
                // type other than bool, int, uint or string, leaves its argument null.
                object[] paramsMethod = new Object[fields.Count];
                for (int i = 0; i < paramsMethod.Length; i++)
                {
                    // bool
                    if (fields[i].type == typeof(bool))
                    {
                        string value = values[i];
                        // Only "да" in any letter case gives true; any other text, "True"
                        // included, gives false.
                        if (value.ToUpper() == "ДА") value = "True";
                        else value = "False";
                        paramsMethod[i] = bool.Parse(value);
                    }

                    // int
                    if (fields[i].type == typeof(int))
                    {
                        paramsMethod[i] = int.Parse(values[i]);
                    }
                    // UInt
                    if (fields[i].type == typeof(uint))
                    {
                        paramsMethod[i] = uint.Parse(values[i]);
                    }
                    // string
                    if (fields[i].type == typeof(string))
                    {
                        paramsMethod[i] = values[i];
                    }
                }
                // Invokes the first public method named MethodName in GetMethods order, whatever
                // its parameters. The argument array must fit that method's signature, or Invoke
                // throws.
                MethodInfo[] methodCall = type.GetMethods();
                bool FindMethod = false;
                foreach (MethodInfo mic in methodCall)
                {
                    if (mic.Name == MethodName)
                    {
                        FindMethod = true;
                        mic.Invoke(scale, paramsMethod);
                        break;
                    }
                }
                if (FindMethod == false)
                    throw new Exception("Method not found");
            }
        }
    }
}
