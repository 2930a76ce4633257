using System;
using System.Net;
using GatewayConfigShared.Lib;
using Xunit;

namespace GatewayConfigShared.Tests
{
    public class ValidationHelperTests
    {
        [Fact]
        public void RejectsEachBrokenRuleWithItsMessage()
        {
            var cases = new (Action check, string message)[]
            {
                (() => ValidationHelper.validateHttpUrl("ftp://example.com"), "Expecting URL to start with http:// or https://"),
                (() => ValidationHelper.validateHttpUrl("http://exa mple.com"), "URL is not well formed according to RFC standards"),
                (() => ValidationHelper.validateHttpUrl("http://example.com/" + new string('a', 61)), "URL is too long"),
                (() => ValidationHelper.validateMqttUrl("https://example.com"), "Expecting URL to start with mqtt:// or mqtts://"),
                (() => ValidationHelper.validateWifiPassword("1234567"), "The WPA standard requires a minimum password length of 8"),
                (() => ValidationHelper.validateWifiPassword("1234\05678"), "Nulls are not allowed in passwords"),
                (() => ValidationHelper.validateWifiPassword(new string('p', 64)), "Password is too long"),
                (() => ValidationHelper.validateWifiUsername(new string('é', 32)), "Username is too long"),
                (() => ValidationHelper.validateAnonymousIdentity("anonymous"), "Expecting format of anonymous@company.com for anonymous identity"),
                (() => ValidationHelper.validateUsername(true, "bob"), "Username must be empty"),
                (() => ValidationHelper.validatePassword(true, ""), "Password cannot be empty"),
                (() => ValidationHelper.validatePrivateKeyPassword(new string('k', 64)), "Private key password is too long"),
                (() => ValidationHelper.validateSsid(""), "Empty SSID"),
                (() => ValidationHelper.validateSsid(new string('s', 33)), "SSID is too long"),
                (() => ValidationHelper.validateIp(" ", true), "IP address cannot be empty"),
                (() => ValidationHelper.validateIp("10.0.0", true), "Expected dotted decimal format for IP address"),
                (() => ValidationHelper.validateIp("10.0.0.256", true), "Expected dotted decimal format for IP address"),
                (() => ValidationHelper.validateIp("0.0.0.0", false), "IP address cannot be 0.0.0.0"),
            };
            foreach (var (check, message) in cases)
                Assert.Equal(message, Assert.Throws<Exception>(check).Message);
        }

        [Fact]
        public void AcceptsValuesAtTheLimits()
        {
            ValidationHelper.validateHttpUrl("HTTPS://example.com/" + new string('a', 59));
            ValidationHelper.validateMqttUrl("mqtts://broker.example.com:8883");
            ValidationHelper.validateWifiPassword("");
            ValidationHelper.validateWifiPassword(new string('p', 63));
            ValidationHelper.validateAnonymousIdentity(null);
            ValidationHelper.validateAnonymousIdentity("anonymous@company.com");
            ValidationHelper.validateUsername(true, "");
            ValidationHelper.validateUsername(false, "");
            ValidationHelper.validatePassword(false, "");
            ValidationHelper.validateSsid(new string('s', 32));
            ValidationHelper.validateIp("0.0.0.0", true);
            Assert.Equal("10.1.2.3", new IPAddress(ValidationHelper.ConvertFromIpAddressToInteger("10.1.2.3")).ToString());
        }
    }
}
