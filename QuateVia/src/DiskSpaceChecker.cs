/*
 * Checks free disk space once per run by writing a 2 MB temporary file on a background thread
 * through Loom and then deleting it. If the write throws an IOException, the disk space warning is
 * raised back on the main thread. The static tested flag is set before the background work starts,
 * so any later call only logs a warning and returns.
 */
using System;
using System.IO;
using QuateVia;
using QuateVia.files;
using UnityEngine;

public class DiskSpaceChecker
{
    private const int TEST_DATA_SIZE = 2 * 1024 * 1024; // 2 megabytes

    public static void PerformDiskSpaceCheck()
    {
        if (tested)
        {
            Debug.LogWarning("Prevented trying to rerun disk space check.");
            return;
        }
        
        // Ticks divided by 10000 gives milliseconds, so each run uses a different file name.
        var checkFile = DataStorage.Instance.GetCommonFile("disk_space_check" + DateTime.Now.Ticks / 10000L + ".tmp");

        tested = true;
        
        Loom.RunAsync(() =>
        {
            bool outOfSpace = false;
            try
            {
                if (!checkFile.Directory.Exists)
                {
                    checkFile.Directory.Create();
                }

                using (var fs = new FileStream(checkFile.FullName, FileMode.Create, FileAccess.ReadWrite))
                {
                    // The buffer is a quarter of TEST_DATA_SIZE, so the loop writes it four times:
                    // 524288 bytes each, 2097152 bytes in total.
                    var bytes = new byte[TEST_DATA_SIZE / 4];
                    int count = 0;
                    while (count < TEST_DATA_SIZE)
                    {
                        fs.Write(bytes, 0, bytes.Length);
                        count += bytes.Length;
                    }
                }
            }
            catch (IOException ex)
            {
                Debug.Log("Disk space check: Writing test data failed! " + ex.Message);
                outOfSpace = true;
            }
            catch (Exception ex)
            {
                // Any other failure is only logged and does not count as out of space, so no
                // warning is shown.
                Debug.LogException(ex);
            }
            finally
            {
                if (checkFile.Exists)
                {
                    try
                    {
                        checkFile.Delete();
                    }
                    catch (Exception)
                    {
                    }
                }
                
                if (outOfSpace)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        Ekapeli.EkapeliInstance.DiskSpaceWarning();
                    });
                }
            }
        });
    }
    
    private static bool tested = false;
}
