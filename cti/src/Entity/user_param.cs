/*
 * Entity for the user_param set: a name paired with text data.
 */
namespace cti.Entity
{
public class user_param
{

    public string name { get; set; }

    public string data { get; set; }

}

}
