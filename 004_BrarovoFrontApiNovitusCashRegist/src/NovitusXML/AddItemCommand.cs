using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    /// <summary>
    /// Serializes as &lt;packet&gt;&lt;item name=".." quantity=".." ...&gt;, with an optional
    /// &lt;discount value=".." .../&gt; child. "name" must stay the first attribute: the worker
    /// recognises the command by "&lt;item name" and reads no reply for it.
    /// </summary>
    [XmlRoot(ElementName = "packet")]
    public class AddItemCommand
    {
        public AddItemCommand()
        {
        }

        public AddItemCommand(string name, decimal quantity, string unit, string rate, decimal price, decimal total, string recipe, decimal charge, string plu, string description, string action)
            : this(name, quantity, unit, rate, price, total, recipe, charge, plu, description, action, null)
        {
        }

        public AddItemCommand(string name, decimal quantity, string unit, string rate, decimal price, decimal total, string recipe, decimal charge, string plu, string description, string action, ItemModifier itemModifier)
        {
            Item = new Item(name, quantity, unit, rate, price, total, recipe, charge, plu, description, action, itemModifier);
        }

        [XmlElement(ElementName = "item")]
        public Item Item { get; set; }
    }

    [Serializable]
    public class Item
    {
        public Item()
        {
        }

        public Item(string name, decimal quantity, string unit, string rate, decimal price, decimal total, string recipe, decimal charge, string plu, string description, string action, ItemModifier itemModifier)
        {
            Name = name;
            Quantity = quantity;
            QuantityUnit = unit;
            Ptu = rate;
            Price = price;
            Total = total;
            Recipe = recipe;
            Charge = charge;
            Plu = plu;
            Description = description;
            ItemAction = action;
            Modifier = itemModifier;
        }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "quantity")]
        public decimal Quantity { get; set; }

        [XmlAttribute(AttributeName = "quantityunit")]
        public string QuantityUnit { get; set; }

        /// <summary>
        /// The VAT rate letter (A to E).
        /// </summary>
        [XmlAttribute(AttributeName = "ptu")]
        public string Ptu { get; set; }

        [XmlAttribute(AttributeName = "price")]
        public decimal Price { get; set; }

        [XmlAttribute(AttributeName = "total")]
        public decimal Total { get; set; }

        [XmlAttribute(AttributeName = "recipe")]
        public string Recipe { get; set; }

        [XmlAttribute(AttributeName = "charge")]
        public decimal Charge { get; set; }

        [XmlAttribute(AttributeName = "plu")]
        public string Plu { get; set; }

        [XmlAttribute(AttributeName = "description")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "action")]
        public string ItemAction { get; set; }

        /// <summary>
        /// Null writes no discount element.
        /// </summary>
        [XmlElement(ElementName = "discount")]
        public ItemModifier Modifier { get; set; }
    }

    /// <summary>
    /// A discount or markup on one item: &lt;discount value="1.50" name="Discount"
    /// action="discount" descid="1"/&gt;; action "markup" raises the price instead.
    /// </summary>
    [Serializable]
    public class ItemModifier
    {
        [XmlAttribute(AttributeName = "value")]
        public string ModValue { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string ModName { get; set; }

        [XmlAttribute(AttributeName = "action")]
        public string ModAction { get; set; }

        [XmlAttribute(AttributeName = "descid")]
        public string ModDescid { get; set; }
    }

    /// <summary>
    /// Reply counterpart; the device sends nothing for an item, so only presence is kept.
    /// </summary>
    [XmlRoot(ElementName = "packet")]
    public class AddItemResult : CommandResultBase
    {
        [XmlElement(ElementName = "item")]
        public ItemResult Item { get; set; }

        [Serializable]
        public class ItemResult
        {
        }
    }
}
