/*
 * Product release versions mapped to sequential integers: Unknown is 0, V_2013 is 1, and each
 * later release adds one, so V_2015R2 takes 4 between V_2015 and V_2016.
 */
namespace WelmeRen.Core.Main
{
    public enum FactoryVersion
    {
        Unknown = 0,
        V_2013 = 1,
        V_2014 = 2,
        V_2015 = 3,
        V_2015R2 = 4,
        V_2016 = 5,
        V_2017 = 6,
        V_2018 = 7,
        V_2019 = 8,
        V_2020 = 9,
        V_2021 = 10,
        V_2022 = 11,
        V_2023 = 12,
        V_2024 = 13,
        V_2025 = 14,
        V_2026 = 15,
        V_2027 = 16,
        V_2028 = 17,
        V_2029 = 18,
        V_2030 = 19,
    }
}
