namespace cti.Entity
{
/// <summary>
/// One saved bookmark (favourite contact) of the mainEntities database; id is its key.
/// </summary>
public class bookmark
{

    public long id { get; set; }

    public string firstname { get; set; }

    public string lastname { get; set; }

    public string mobile { get; set; }

    public string phone { get; set; }

}

}
