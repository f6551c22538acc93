/*
 * Carries the counts of files a restore wrote and expected to write.
 */
namespace FirefoxLibreBackup;

public sealed class RestoreResult
{
    public int RestoredFiles { get; set; }
    public int ExpectedFiles { get; set; }
}
