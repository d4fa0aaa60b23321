/*
 * Checks that the remote-support executable counts as Ready only when its SHA-256 matches the
 * expected value; an absent file gives Missing and other content gives Modified.
 */
using System.Security.Cryptography;

namespace TorleNix.Tests;

public class RemoteSupportTests
{
    [Fact]
    public void OnlyTheShippedExecutableIsReady()
    {
        // The test output has no Support folder, so Launch's own arguments find nothing.
        Assert.Equal(RemoteSupportStatus.Missing,
            RemoteSupportUi.CheckExecutable(RemoteSupportUi.ExecutablePath, RemoteSupportUi.ExpectedSha256));

        string path = Path.Combine(TestProfile.NewFolder(), "Supremo Studio.exe");
        byte[] content = [1, 2, 3];
        File.WriteAllBytes(path, content);
        Assert.Equal(RemoteSupportStatus.Modified, RemoteSupportUi.CheckExecutable(path, RemoteSupportUi.ExpectedSha256));
        // The same file passes once the expected hash is its own.
        Assert.Equal(RemoteSupportStatus.Ready, RemoteSupportUi.CheckExecutable(path, Convert.ToHexString(SHA256.HashData(content))));
    }
}
