/*
 * Entity for the image set: a name paired with text data.
 */
namespace cti.Entity
{
public class image
{

    public string name { get; set; }

    public string data { get; set; }

}

}
