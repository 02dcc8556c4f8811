/*
 * Three priority tiers in falling order, where Highest is 0 and Lowest is 2.
 */
using HTTP;
using UnityEngine;

public enum PriorityQueueType
{
    Highest,
    Middle,
    Lowest
}
