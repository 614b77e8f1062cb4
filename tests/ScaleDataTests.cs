/*
 * Xunit tests for the CSV side and the driver side of ScaleData, using one shared three-field
 * template. The CSV tests write files in code page 1251 and read them back the same way. The send
 * tests pass string rows to a ScaleDriver either by setting properties or as method arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace PelteRa.Tests
{
    public class CsvTests
    {
        /// <summary>
        /// Files are written and read in code page 1251 so that the Cyrillic headers compare equal.
        /// </summary>
        static Encoding win1251 = Encoding.GetEncoding(1251);

        /// <summary>
        /// These are the same fields as in the example program. SendTests reuses this template, so
        /// changing a field here affects both test classes.
        /// </summary>
        internal static ScaleData Template()
        {
            ScaleData data = new ScaleData();
            data.AddField("Number", "Номер", "%i", typeof(int));
            data.AddField("Name", "Наименование", "Товар %i", typeof(string));
            data.AddField("Price", "Цена;руб", "%i00", typeof(uint));
            return data;
        }

        static string WriteFile(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text, win1251);
            return path;
        }

        [Fact]
        public void SaveSampleCSV_WritesHeaderAndNumberedRows()
        {
            string path = Path.GetTempFileName();
            Template().SaveSampleCSV(path);

            string[] lines = File.ReadAllLines(path, win1251);
            // There are ten lines: the header plus nine sample rows in which %i takes the row
            // number, so row 9 gives 9, Товар 9 and 900 from %i00. The header shows Цена;руб as
            // Цена_руб because the semicolon is the delimiter.
            Assert.Equal(10, lines.Length);
            Assert.Equal("Номер;Наименование;Цена_руб;", lines[0]);
            Assert.Equal("1;Товар 1;100;", lines[1]);
            Assert.Equal("9;Товар 9;900;", lines[9]);
        }

        [Fact]
        public void CheckTemplateCSV_AcceptsMatchingHeader()
        {
            Template().CheckTemplateCSV(WriteFile("Номер;Наименование;Цена_руб;\n"));
        }

        [Theory]
        [InlineData("Номер;Наименование;\n")]
        [InlineData("Номер;Имя;Цена_руб;\n")]
        public void CheckTemplateCSV_WrongCountOrNameThrows(string header)
        {
            Assert.Throws<ScaleData.LoadCsvException>(() => Template().CheckTemplateCSV(WriteFile(header)));
        }

        [Fact]
        public void LoadCSV_ReadsRowsUpToFirstEmptyLine()
        {
            // The second data row has no trailing delimiter and is still read. The blank line ends
            // reading, so the Соль row is never returned.
            string path = WriteFile("Номер;Наименование;Цена_руб;\n1;Сыр;150;\n2;Хлеб;40\n\n3;Соль;20;\n");

            List<ScaleData.Row> rows = Template().LoadCSV(path);

            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "1", "Сыр", "150" }, rows[0].fieldValue);
            Assert.Equal(new[] { "2", "Хлеб", "40" }, rows[1].fieldValue);
        }

        /// <summary>
        /// The delimiter follows the header. A tab-separated header lets a value hold a semicolon,
        /// and a semicolon header lets a value hold a tab.
        /// </summary>
        [Theory]
        [InlineData("Номер\tНаименование\tЦена_руб\n5\tМасло; 82%\t120\n", "Масло; 82%")]
        [InlineData("Номер;Наименование;Цена_руб;\n5;Масло\t82%;120;\n", "Масло\t82%")]
        public void ChecksAndLoadsWithOtherDelimiterInValue(string text, string name)
        {
            string path = WriteFile(text);
            ScaleData data = Template();

            data.CheckTemplateCSV(path);
            List<ScaleData.Row> rows = data.LoadCSV(path);

            Assert.Single(rows);
            Assert.Equal(new[] { "5", name, "120" }, rows[0].fieldValue);
        }

        [Fact]
        public void LoadCSV_MissingValueThrows()
        {
            // The row has two values for three fields, so loading must throw instead of returning
            // a short row.
            string path = WriteFile("Номер;Наименование;Цена_руб;\n1;Сыр;\n");
            Assert.Throws<ScaleData.LoadCsvException>(() => Template().LoadCSV(path));
        }

        [Fact]
        public void SaveCSV_LoadsBackWithDelimitersAsUnderscore()
        {
            ScaleData data = Template();
            ScaleData.Row row = new ScaleData.Row();
            // Both delimiters appear in the name. Saving turns each into an underscore, so the
            // loaded value differs from the saved one.
            row.fieldValue = new[] { "5", "Масло; 82%\tсливочное", "120" };
            string path = Path.GetTempFileName();

            data.SaveCSV(path, new List<ScaleData.Row> { row });
            List<ScaleData.Row> rows = data.LoadCSV(path);

            Assert.Single(rows);
            Assert.Equal(new[] { "5", "Масло_ 82%_сливочное", "120" }, rows[0].fieldValue);
        }
    }

    public class SendTests
    {
        [Fact]
        public void ByProperty_SetsPropertiesAndCallsMethod()
        {
            ScaleDriver driver = new ScaleDriver();

            // 3000000000 is above int.MaxValue but fits in uint, so it is accepted only because
            // Price is typed uint.
            CsvTests.Template().SetPropertyAndInvokeMethod(driver, "AddGoods", new[] { "7", "Сыр", "3000000000" });

            Assert.Single(driver.Goods);
            Assert.Equal(7, driver.Goods[0].Number);
            Assert.Equal("Сыр", driver.Goods[0].Name);
            Assert.Equal(3000000000u, driver.Goods[0].Price);
        }

        [Fact]
        public void ByProperty_FieldWithoutPropertyThrows()
        {
            ScaleData data = CsvTests.Template();
            // Weight is added without a type. The test expects the property path to throw when it
            // reaches the fourth value.
            data.AddField("Weight", "Вес", "1");
            Assert.ThrowsAny<Exception>(() => data.SetPropertyAndInvokeMethod(new ScaleDriver(), "AddGoods", new[] { "7", "Сыр", "150", "1" }));
        }

        [Fact]
        public void AsArguments_ConvertsByTypeAndCallsMethod()
        {
            ScaleData data = CsvTests.Template();
            // The fourth field is bool, and the assertions expect да to be read as true and нет as
            // false.
            data.AddField("ByWeight", "Весовой", "да", typeof(bool));
            // With UseProperty off, values are converted by field type and passed as arguments to
            // the named method instead of being set as properties.
            data.UseProperty = false;
            ScaleDriver driver = new ScaleDriver();

            data.SetPropertyAndInvokeMethod(driver, "LoadGoods", new[] { "7", "Сыр", "150", "да" });
            data.SetPropertyAndInvokeMethod(driver, "LoadGoods", new[] { "8", "Хлеб", "40", "нет" });

            Assert.Equal(2, driver.Goods.Count);
            Assert.Equal(7, driver.Goods[0].Number);
            Assert.Equal("Сыр", driver.Goods[0].Name);
            Assert.Equal(150u, driver.Goods[0].Price);
            Assert.True(driver.Goods[0].ByWeight);
            Assert.False(driver.Goods[1].ByWeight);
        }

        [Fact]
        public void AsArguments_NoSuchMethodThrows()
        {
            ScaleData data = CsvTests.Template();
            data.UseProperty = false;
            // Invoking Print with these values must throw on the argument path.
            Assert.ThrowsAny<Exception>(() => data.SetPropertyAndInvokeMethod(new ScaleDriver(), "Print", new[] { "7", "Сыр", "150" }));
        }
    }
}
