/*
 * Reuses every member of Track as a separate serializable type, which migrate_100 gives its own
 * table.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using SQLite4Unity3d;

[Serializable]
public class TrackSnapshot : Track
{

}
