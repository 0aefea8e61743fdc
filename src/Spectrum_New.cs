/*
 * Builds a mirrored grid of prefab cubes around this object and, on every frame, lights each
 * column to the height of one audio spectrum bin. Start picks the column count from the camera
 * aspect and creates four mirrored copies per column and row, grouped in CubeGroups in
 * column-major order. Update reads 256 bins from the AudioListener, maps bin i to column i, turns
 * on the rows up to the scaled amplitude and tints them between two colours. OnEnable hides every
 * group.
 */
using System.Collections.Generic;
using UnityEngine;

public class Spectrum_New : MonoBehaviour {
    /// <summary>
    /// Scales raw bin amplitude to rows. Example: an amplitude of 0.02 with a value of 100 gives 2
    /// lit rows.
    /// </summary>
    public int spectrumScaleValue;
    public GameObject prefab;
    /// <summary>
    /// Replaced in Start by a value chosen from the camera aspect.
    /// </summary>
    public float gridX = 5;
    public float gridY = 5;
    public float xSpacing = 2;
    public float ySpacing = 2;
    public Color colorStart = Color.red;
    public Color colorEnd = Color.green;
    /// <summary>
    /// Cubes are created only when this is false.
    /// </summary>
    public bool spawnRight = true;
    public Renderer rend;
    /// <summary>
    /// Group for column c and row r sits at index c * gridY + r, matching the nested loops in
    /// Start.
    /// </summary>
    public List<CubeGroups> groupsOfBlocks = new List<CubeGroups>();

    private void Start()
    {
        // Example: a 16:9 aspect of about 1.778 gives 18 columns, and a 4:3 aspect of about 1.333
        // gives 14.
        if (Camera.main.aspect >= 1.77)
            gridX = 18;
        else if (Camera.main.aspect >= 1.7)
            gridX = 17;
        else if (Camera.main.aspect >= 1.6)
            gridX = 16;
        else if (Camera.main.aspect >= 1.5)
            gridX = 15;
        else
            gridX = 14;

        rend = GetComponent<Renderer>();
        Vector3 centerOriginalCubePosition = gameObject.transform.position;

        if (!spawnRight)
        {
            for (int y = 0; y < gridX; y++)
            {
                for (int z = 0; z < gridY; z++)
                {
                    // The four copies mirror left/right and up/down. In column 0 or row 0, pairs
                    // of copies land on the same position.
                    Vector3 pos = new Vector3(-y * xSpacing, z * ySpacing, 0f) + centerOriginalCubePosition;
                    GameObject block1 = Instantiate(prefab, pos, Quaternion.identity);
                    block1.transform.SetParent(gameObject.transform);

                    Vector3 pos2 = new Vector3(-y * xSpacing, -z * ySpacing, 0f) + centerOriginalCubePosition;
                    GameObject block2 = Instantiate(prefab, pos2, Quaternion.identity);
                    block2.transform.SetParent(gameObject.transform);

                    Vector3 pos3 = new Vector3(y * xSpacing, z * ySpacing, 0f) + centerOriginalCubePosition;
                    GameObject block3 = Instantiate(prefab, pos3, Quaternion.identity);
                    block3.transform.SetParent(gameObject.transform);

                    Vector3 pos4 = new Vector3(y * xSpacing, -z * ySpacing, 0f) + centerOriginalCubePosition;
                    GameObject block4 = Instantiate(prefab, pos4, Quaternion.identity);
                    block4.transform.SetParent(gameObject.transform);

                    CubeGroups groupOfBlocks = new CubeGroups(block1, block2, block3, block4);
                    groupsOfBlocks.Add(groupOfBlocks);
                }
            }
        }
    }

    /// <summary>
    /// On first activation OnEnable runs before Start, so the list is still empty. Later re-enables
    /// hide every cube until Update lights them again.
    /// </summary>
    void OnEnable()
    {
        for (int y = 0; y < groupsOfBlocks.Count; y++)
        {
            groupsOfBlocks[y].block1.SetActive(false);
            groupsOfBlocks[y].block2.SetActive(false);
            groupsOfBlocks[y].block3.SetActive(false);
            groupsOfBlocks[y].block4.SetActive(false);
        }
    }

    void Update()
    {
        // Allocated every frame. GetSpectrumData needs a power-of-two length, and 256 meets that.
        float[] spectrum = new float[256];

        AudioListener.GetSpectrumData(spectrum, 0, FFTWindow.Hamming);

        // Rows start at 1, so the row-0 groups are never switched on or off here.
        for (int height = 1; height < gridY; height++)
        {
            for (int index = 0; index < gridX; index++)
            {
                // Clamped to between 0 and gridY. Example: with gridY 5, a scaled value of 7
                // becomes 5.
                float spectrumScale = Mathf.Clamp(spectrum[index] * spectrumScaleValue, 0, gridY);
                // Example: with gridY 5, column 2 and row 3 give group 13.
                float groupIndex = gridY * index + height;

                if (spectrumScale >= height)
                {
                    groupsOfBlocks[(int)groupIndex].block1.SetActive(true);
                    groupsOfBlocks[(int)groupIndex].block2.SetActive(true);
                    groupsOfBlocks[(int)groupIndex].block3.SetActive(true);
                    groupsOfBlocks[(int)groupIndex].block4.SetActive(true);

                    // Color.Lerp clamps its factor, so a scale of 2 gives the midpoint colour and
                    // 4 or more gives colorEnd.
                    var colorValue = spectrumScale / 4f;
                    // Renderer.material gives each cube its own material instance, so each tint
                    // affects only that cube.
                    groupsOfBlocks[(int)groupIndex].block1.GetComponent<MeshRenderer>().material.color = Color.Lerp(colorStart, colorEnd, colorValue);
                    groupsOfBlocks[(int)groupIndex].block2.GetComponent<MeshRenderer>().material.color = Color.Lerp(colorStart, colorEnd, colorValue);
                    groupsOfBlocks[(int)groupIndex].block3.GetComponent<MeshRenderer>().material.color = Color.Lerp(colorStart, colorEnd, colorValue);
                    groupsOfBlocks[(int)groupIndex].block4.GetComponent<MeshRenderer>().material.color = Color.Lerp(colorStart, colorEnd, colorValue);
                }
                else
                {
                    groupsOfBlocks[(int)groupIndex].block1.SetActive(false);
                    groupsOfBlocks[(int)groupIndex].block2.SetActive(false);
                    groupsOfBlocks[(int)groupIndex].block3.SetActive(false);
                    groupsOfBlocks[(int)groupIndex].block4.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Holds the four mirrored copies for one column and row so they can be switched together.
    /// </summary>
    [System.Serializable]
    public class CubeGroups
    {
        public GameObject block1;
        public GameObject block2;
        public GameObject block3;
        public GameObject block4;

        public CubeGroups(GameObject bl1, GameObject bl2, GameObject bl3, GameObject bl4)
        {
            this.block1 = bl1;
            this.block2 = bl2;
            this.block3 = bl3;
            this.block4 = bl4;
        }
    }
}
