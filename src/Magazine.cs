/*
 * Magazine description read from one XML node. Id, model name, capacity, price, nameId and
 * shortNameId are read straight from attributes, and the rest come through XmlHelper. Every value
 * is set in the constructor and exposed read-only.
 */
using System.Xml;

public class Magazine
{
    private int _id;
    private int _capacity;
    private string _dummyName = string.Empty;
    private string _price = "0";

    /// <summary>
    /// The directly read attributes must exist: a missing one makes .Value throw
    /// NullReferenceException, and a non-integer id or capacity makes int.Parse throw
    /// FormatException.
    /// </summary>
    public Magazine(XmlNode node)
    {
        _id = int.Parse(node.Attributes["id"].Value);
        _dummyName = node.Attributes["model"].Value;
        _capacity = int.Parse(node.Attributes["capacity"].Value);
        // Price is kept as the raw attribute string and is not parsed.
        _price = node.Attributes["price"].Value;
        NameId = node.Attributes["nameId"].Value;
        ShortNameId = node.Attributes["shortNameId"].Value;
        FullPrefab = XmlHelper.GetStringAttribute(node, "fullPrefab");
        StorePrefab = XmlHelper.GetStringAttribute(node, "storePrefab");
        SmallPrefab = XmlHelper.GetStringAttribute(node, "smallPrefab");
        Power = XmlHelper.GetIntAttribute(node, "power");
        CapacityParam = XmlHelper.GetStringAttribute(node, "capacityStore");
    }

    public int Id { get { return _id; } }
    public string DummyName { get { return _dummyName; } }
    public int Power { get; private set; }
    public int Capacity { get { return _capacity; } }
    public string CapacityParam { get; private set; }

    public string Price
    {
        get { return _price; }
    }

    public string NameId { get; private set; }
    public string ShortNameId { get; private set; }
    public string FullPrefab { get; private set; }
    public string StorePrefab { get; private set; }
    public string SmallPrefab { get; private set; }
}
