namespace ComponentsCommon.Interfaces;

/// <summary>
/// NONE is zero, so a default value means no database kind is selected.
/// </summary>
public enum RDBMS
{
    NONE = 0,
    FB,
    ORA,
    MS,
    PG,
    ORA19
}
