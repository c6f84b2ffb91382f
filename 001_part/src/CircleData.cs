/*
 * Holds one circle's hole angle and the entities placed on it.
 */
using System.Collections.Generic;

public class CircleData
{
    public float HoleAngle;
    public List<EntityData> Entities = new List<EntityData>();
}
