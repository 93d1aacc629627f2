/*
 * Carries a minimum and maximum list length for whatever reads this attribute; it checks nothing
 * itself.
 */
using UnityEngine;

public class MinMaxListAttribute : PropertyAttribute
{
    public int Min { get; private set; }
    public int Max { get; private set; }
    public MinMaxListAttribute(int minLength, int maxLength)
    {
        this.Min = minLength;
        this.Max = maxLength;
    }
}
