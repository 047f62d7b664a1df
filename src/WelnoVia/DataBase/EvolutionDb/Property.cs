namespace WelnoVia.DataBase.EvolutionDb
{
    /// <summary>
    /// A property of a DBR connector.
    /// </summary>
    public class Property
    {
    }

    /// <summary>
    /// The configuration of a DBR connector property.
    /// </summary>
    public class PropertyConf
    {
    }
}
