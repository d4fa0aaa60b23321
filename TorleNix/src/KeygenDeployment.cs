/*
 * Holds the Keygen product settings: account, product and policy identifiers, public key and tag.
 */
using ElriVio;

namespace TorleNix;

public static class KeygenDeployment
{
    public static readonly KeygenProduct Product = new KeygenProduct(
        "<KEYGEN_ACCOUNT_ID>",
        "<KEYGEN_PRODUCT_ID>",
        "<KEYGEN_POLICY_ID>",
        "<KEYGEN_PUBLIC_KEY>",
        "torlenix:v1");
}
