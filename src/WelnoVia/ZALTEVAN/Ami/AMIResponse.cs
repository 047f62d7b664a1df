/*
 * Parses the text of one AMI reply into a key/value dictionary and keeps the raw text alongside
 * it. CheckKeyValue and isSuccess then test that dictionary for exact values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoVia.ZALTEVAN.Ami
{
    public class AMIResponse
    {
        public Dictionary<string, string> Response { set; get; }
        public string RawResponse {get;}
        /// <summary>
        /// True only when the Response key is exactly "Success"; the comparison is case-sensitive.
        /// </summary>
        public bool isSuccess => CheckKeyValue("Response", "Success");


        public AMIResponse(string rawResponse)
        {
            RawResponse = rawResponse;
            Response = new Dictionary<string, string>();
            foreach (var key_value_line in  rawResponse.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None) )
            {
                // Only the text between the first and second ": " becomes the value, so "Message:
                // a: b" yields "a"; lines without ": " are skipped.
                var key_and_value = key_value_line.Split(new[] { ": " }, StringSplitOptions.None);
                if (key_and_value.Count() > 1)
                {
                    string key = key_and_value[0];
                    string value = key_and_value[1];

                    // When a key repeats, its first occurrence wins.
                    if (!Response.ContainsKey(key))
                    {
                        Response.Add(key, value);
                    }
                }
            }
            


            

        }



        public bool CheckKeyValue(string key, string value)
        {
            if (Response.ContainsKey(key) && Response[key] == value)
            {
                return true;
            }

            return false;
        }

    }
}
