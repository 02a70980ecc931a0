/*
 * Tests U8-side helpers against LocalServer, which records the request body and headers and
 * replies with a fixed status and body. Covered are the millisecond Unix time stamp and
 * HttpHelper's JSON post, form post and get. They also check how HttpClientPost treats error
 * statuses depending on apiType, and how PostToOA follows a redirect.
 */
using System;
using System.Collections.Generic;
using BrilaTro.FromERP.Model;
using BrilaTro.FromERP.U8;
using BrilaTro.FromERP.U8.Enum;
using BrilaTro.FromERP.U8.Extension;
using Xunit;

namespace BrilaTro.Tests
{
    public class FromERPU8Tests
    {
        [Fact]
        public void MillisecondsTimeStampCountsFromTheUnixEpochInUtc()
        {
            // The epoch gives 0. 2023-11-14 22:13:20.123 UTC is 1,700,000,000 seconds plus 123 ms,
            // which gives 1700000000123.
            Assert.Equal(0L, new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToMillisecondsTimeStamp());
            Assert.Equal(1700000000123L, new DateTime(2023, 11, 14, 22, 13, 20, 123, DateTimeKind.Utc).ToMillisecondsTimeStamp());
        }

        [Fact]
        public void HttpClientPostSendsTokenAndHeadersAndReadsTheAnswer()
        {
            using (var server = new LocalServer(200, "{\"Result\":\"ok\",\"Success\":true}"))
            {
                // Extra headers are copied onto the request under the given names.
                var headers = new Dictionary<string, string> { { "tenantId", "6000" } };
                // The token goes out as a Bearer Authorization header; .Result blocks on the
                // returned task.
                AbpResultDto<string> answer = HttpHelper.HttpClientPost<AbpResultDto<string>>(server.Url, "{\"a\":1}", headers, "application/json", "tok").Result;

                Assert.True(answer.Success);
                Assert.Equal("ok", answer.Result);
                Assert.Equal("{\"a\":1}", server.RequestBody);
                Assert.Equal("Bearer tok", server.RequestHeaders["Authorization"]);
                Assert.Equal("6000", server.RequestHeaders["tenantId"]);
            }
        }

        [Fact]
        public void HttpClientPostReadsAnAbpErrorButThrowsOnOtherFailures()
        {
            const string abpError = "{\"Success\":false,\"Error\":{\"Message\":\"单据不存在\"}}";
            using (var server = new LocalServer(500, abpError))
            {
                // With apiType ABP, a 500 reply whose body is an ABP error object is deserialized
                // and returned with Success false instead of being thrown.
                AbpResultDto<string> answer = HttpHelper.HttpClientPost<AbpResultDto<string>>(server.Url, "{}", apiType: ApiType.ABP.ToString()).Result;
                Assert.False(answer.Success);
                Assert.Equal("单据不存在", answer.Error.Message);
            }
            // Without apiType, the same 500 reply throws. Because .Result wraps the exception, the
            // body text is looked for in InnerException.
            using (var server = new LocalServer(500, abpError))
            {
                var failure = Assert.ThrowsAny<Exception>(() => HttpHelper.HttpClientPost<AbpResultDto<string>>(server.Url, "{}").Result);
                Assert.Contains("单据不存在", failure.InnerException.Message);
            }
            // Under apiType ABP, a 400 reply with a plain-text body still throws, and the body
            // appears in the inner exception message.
            using (var server = new LocalServer(400, "bad request"))
            {
                var failure = Assert.ThrowsAny<Exception>(() => HttpHelper.HttpClientPost<AbpResultDto<string>>(server.Url, "{}", apiType: ApiType.ABP.ToString()).Result);
                Assert.Contains("bad request", failure.InnerException.Message);
            }
        }

        [Fact]
        public void PostFormThrowsWhenTheTokenRequestIsRefused()
        {
            // Every field of the token request is filled so that the form-encoded body can be
            // checked.
            var input = new BrilaTro.FromERP.U8.Model.TokenInputDto { route = "r", grant_type = "password", client_id = "id", client_secret = "secret", username = "job", sign = "s", clientExplorer = "job" };
            using (var server = new LocalServer(401, "{\"access_token\":\"\"}"))
            {
                // A 401 reply makes PostForm fail even though its body parses. The request body
                // shows the fields were sent form-encoded as client_id=id.
                Assert.ThrowsAny<Exception>(() => HttpHelper.PostForm<BrilaTro.FromERP.U8.Model.TokenDto, BrilaTro.FromERP.U8.Model.TokenInputDto>(server.Url, input).Result);
                Assert.Contains("client_id=id", server.RequestBody);
            }
        }

        [Fact]
        public void HttpClientGetReadsAnInfluxDbQueryAnswer()
        {
            // The reply nests results, then series, each series holding column names and rows of
            // mixed values.
            const string answer = "{\"results\":[{\"statement_id\":0,\"series\":[{\"name\":\"p_plc_points\","
                + "\"columns\":[\"time\",\"point\",\"value\"],\"values\":[[\"2025-01-01T00:00:00Z\",\"A1\",1.5],[\"2025-01-01T00:00:10Z\",\"A2\",null]]}]}]}";
            using (var server = new LocalServer(200, answer))
            {
                InfluxSeries series = HttpHelper.HttpClientGet<InfluxReturnDto>(server.Url, "application/json", "tok").Result.results[0].series[0];
                Assert.Equal(new List<string> { "time", "point", "value" }, series.columns);
                Assert.Equal(2, series.values.Count);
                Assert.Equal("A1", series.values[0][1]);
                // A number in a row compares equal to the double 1.5, and a JSON null stays null.
                Assert.Equal(1.5, series.values[0][2]);
                Assert.Null(series.values[1][2]);
            }
        }

        [Fact]
        public void PostToOAFollowsARedirectAndWrapsFailures()
        {
            // The first server replies 302 with a Location on the second. PostToOA must deliver
            // the same body and the token and userid headers to the new address, then return that
            // reply's text.
            using (var target = new LocalServer(200, "{\"code\":\"1\"}"))
            using (var server = new LocalServer(302, "", location: target.Url + "moved"))
            {
                Assert.Equal("{\"code\":\"1\"}", LANTAVIAUser_U8.PostToOA(server.Url, "{\"params\":{}}", "tok", "app", "user"));
                Assert.Equal("{\"params\":{}}", target.RequestBody);
                Assert.Equal("tok", target.RequestHeaders["token"]);
                Assert.Equal("user", target.RequestHeaders["userid"]);
            }
            // A 404 comes back as an exception whose message starts with the fixed prefix checked
            // below.
            using (var server = new LocalServer(404, "missing"))
            {
                var failure = Assert.ThrowsAny<Exception>(() => LANTAVIAUser_U8.PostToOA(server.Url, "{}", "tok", "app", "user"));
                Assert.StartsWith("提交OA异常：", failure.Message);
            }
        }
    }
}
