/*
 * Three redemption kinds; Single is zero and thus the default value.
 */
using System;
namespace Lannetra.Core.Models.Commons
{
    public enum RedemptionType
    {
        Single,
        Infinite,
        Multiple
    }
}
