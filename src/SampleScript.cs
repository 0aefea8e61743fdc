/*
 * Data for one sample: its audio clip, type category, pack and sample identifiers, column, loop
 * grid length and beat count.
 */
using UnityEngine;

public class SampleScript : MonoBehaviour
{

    public enum State
    {
        drums,
        bass,
        melody,
        vocal,
        other
    }

    public AudioClip sampleName;
    public int loopGridLength;
    public int packID;
    public int col;
    public int sampleID;
    public State sampleType = State.drums;

    public int beats;
}
