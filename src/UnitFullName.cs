/*
 * Holds a unit's first and last name, stored as XML attributes "first" and "last", and joins them
 * into one display string that skips a missing part.
 */
using System.Xml.Serialization;

public class UnitFullName
{
    [XmlAttribute("first")]
    public string FirstName;

    [XmlAttribute("last")]
    public string LastName;

    public UnitFullName()
    {
    }

    public UnitFullName(string firstName, string lastName)
    {
        FirstName = firstName;
        LastName = lastName;
    }

    [XmlIgnore]
    public string FullName
    {
        get
        {
            // ("A", null) gives "A"; (null, "B") gives "B"; (null, null) gives an empty string;
            // both set gives "A B".
            if (string.IsNullOrEmpty(LastName))
                return FirstName ?? string.Empty;
            if (string.IsNullOrEmpty(FirstName))
                return LastName;
            return FirstName + " " + LastName;
        }
    }
}
