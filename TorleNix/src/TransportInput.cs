namespace TorleNix;

/// <summary>
/// What the main window collects for one declaration and its CMR notes.
/// </summary>
public sealed record TransportInput(
    string PickupAddress,
    string DeliveryAddress,
    string Plate,
    int Packages,
    bool DeliveryAtBuyerPremises,
    CmrAdditionalFields? Cmr,
    string ReceiverFirstName,
    string ReceiverLastName,
    bool OmitReceiverName,
    string ReceiverDocument,
    string VehicleCountryCode,
    string DeclarationGoodsText,
    string CmrGoodsText)
{
    /// <summary>First and last name, then the identity document when one is given: "J. Doe, ID 123".</summary>
    public string ReceiverNameWithId =>
        $"{ReceiverFirstName} {ReceiverLastName}".Trim()
        + (string.IsNullOrWhiteSpace(ReceiverDocument) ? "" : ", ID " + ReceiverDocument.Trim());
}

/// <summary>
/// The CMR fields that only the advanced mode asks for.
/// </summary>
public sealed class CmrAdditionalFields
{
    public string OtherDocuments { get; init; } = "";
    public string Marks { get; init; } = "";
    public string Packing { get; init; } = "";
    public string StatisticalNumber { get; init; } = "";
    public string GrossWeight { get; init; } = "";
    public string SenderInstructions { get; init; } = "";
    public string FreightPayment { get; init; } = "";
    public string CashOnDelivery { get; init; } = "";
    public string SuccessiveCarriers { get; init; } = "";
    public string CarrierReservations { get; init; } = "";
    public string SpecialAgreements { get; init; } = "";
    public string CarriageCharges { get; init; } = "";
    public string ActualReceiptDate { get; init; } = "";
}
