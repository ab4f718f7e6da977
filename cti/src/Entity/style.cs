/*
 * Entity for the style set: a name paired with text data.
 */
namespace cti.Entity
{
public class style
{

    public string name { get; set; }

    public string data { get; set; }

}

}
