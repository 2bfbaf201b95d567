/*
 * Writes a text file at path with one line per user, user1 through userN where N is count,
 * triggered once by ticking debug.
 */
using System.IO;
using UnityEngine;

public class CvsCreate : MonoBehaviour
{
    public string path;
    public int count = 400;

    public bool debug = false;

    void Start()
    {

    }

    void Update()
    {
        if (debug)
        {
            debug = false;
            Create();
        }
    }

    void Create()
    {
        // Passing false overwrites any existing file rather than appending.
        StreamWriter writer = new StreamWriter(path, false);

        // A count of zero or less yields an empty file.
        for (int i = 1; i <= count; i++)
        {
            writer.WriteLine("user" + i);
        }

        writer.Close();
        writer.Dispose();
    }

}
