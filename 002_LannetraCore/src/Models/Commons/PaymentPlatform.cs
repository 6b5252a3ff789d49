namespace Lannetra.Core.Models.Commons
{
    /// <summary>
    /// Enumeration des plateformes de paiement disponibles
    /// </summary>
    public enum PaymentPlatform
    {
        /// <summary>
        /// Stripe is first, so it is the value 0 and the default payment platform.
        /// </summary>
        Stripe,
        Paypal,
        Lannetra,
        Apple,
        Google,
        Transfer,
        Business,
        Bancontact,
        GiftCode,
        Partnership,
        FamilyMember
    }
}
