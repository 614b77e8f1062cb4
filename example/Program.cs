/*
 * Loads goods rows from the CSV file named on the command line, passes each row to a ScaleDriver,
 * then prints the driver's goods. The field template comes first because writing a sample,
 * checking the header and loading all use it. A missing file is replaced by a generated sample,
 * which is then checked and loaded like any other file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PelteRa
{
    class Program
    {
        static int Main(string[] args)
        {
            // Exit code 2 means wrong usage, 1 means the CSV failed its check or load, and 0 means
            // success.
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Example.exe goods.csv");
                return 2;
            }
            string filename = args[0];

            // шаблон: имена полей совпадают со свойствами драйвера весов
            ScaleData data = new ScaleData();
            data.AddField("Number", "Номер", "%i", typeof(int));
            data.AddField("Name", "Наименование", "Товар %i", typeof(string));
            data.AddField("Price", "Цена;руб", "%i00", typeof(uint));

            if (!File.Exists(filename))
            {
                data.SaveSampleCSV(filename);
                Console.WriteLine("Sample written to " + filename);
            }

            try
            {
                // The header is checked before loading so that a mismatched file raises
                // LoadCsvException. Only that exception is caught below, giving a message and exit
                // code 1.
                data.CheckTemplateCSV(filename);
                List<ScaleData.Row> rows = data.LoadCSV(filename);

                ScaleDriver driver = new ScaleDriver();
                for (int r = 0; r < rows.Count; r++)
                    data.SetPropertyAndInvokeMethod(driver, "AddGoods", rows[r].fieldValue);

                for (int g = 0; g < driver.Goods.Count; g++)
                    Console.WriteLine(driver.Goods[g]);
            }
            catch (ScaleData.LoadCsvException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            return 0;
        }
    }
}
