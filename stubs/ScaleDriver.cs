// Stand-in for the scales' driver: the real one talks to a label-printing scale (a device) that
// this machine cannot have. It keeps in memory every goods item it is sent, in the order sent.
using System.Collections.Generic;

namespace PelteRa
{
    public class ScaleDriver
    {
        public class GoodsItem
        {
            public int Number;
            public string Name;
            public uint Price;
            public bool ByWeight;

            public override string ToString()
            {
                return Number + " | " + Name + " | " + Price + " | " + ByWeight;
            }
        }

        public int Number { get; set; }
        public string Name { get; set; }
        public uint Price { get; set; }

        public List<GoodsItem> Goods = new List<GoodsItem>();

        // keeps one goods item made from the current property values
        public void AddGoods()
        {
            LoadGoods(Number, Name, Price, false);
        }

        // keeps one goods item made from the arguments
        public void LoadGoods(int number, string name, uint price, bool byWeight)
        {
            GoodsItem item = new GoodsItem();
            item.Number = number;
            item.Name = name;
            item.Price = price;
            item.ByWeight = byWeight;
            Goods.Add(item);
        }
    }
}
