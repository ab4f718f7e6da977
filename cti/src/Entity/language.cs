/*
 * Entity for the language set: a name plus string columns fr and en.
 */
namespace cti.Entity
{
public class language
{

    public string name { get; set; }

    public string fr { get; set; }

    public string en { get; set; }

}

}
