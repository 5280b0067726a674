/*
 * Checks strings against fixed formats chosen by enumValidateType. Validate maps each type to a
 * regular expression; for SocialCreditCode it defers to IsNumAndEnCh. IsNumAndEnCh accepts a shape
 * match, or falls back to CheckSocialCreditCode's exact-match list and check-character
 * computation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SyreRen.Common
{
    public static class ValidateHelper
    {
        /// <summary>
        /// 验证类型
        /// </summary>
        public enum enumValidateType
        {
            Number,
            Phone,
            HandSet,
            IdCard,
            Date,
            Decimal,
            PostMunber,
            EMail,
            NegNumber, //负数
            Yzm6,//6位数字
            SocialCreditCode, //统一社会信用代码
            /// <summary>
            /// These aliases share values with IdCard, EMail, HandSet and SocialCreditCode, so
            /// Validate treats each alias exactly like its primary member.
            /// </summary>
            CARDNO = IdCard, //证件号码
            Email = EMail,
            Phonenumber = HandSet, //手机号码
            UNIFIEDCODE = SocialCreditCode, //统一社会信用代码
        }

        /// <summary>
        /// 进行验证
        /// </summary>
        /// <param name="_ValidateString">需要验证的字符串</param>
        /// <param name="_ValidateType">需要验证的类型，详见枚举</param>
        /// <returns></returns>
        public static bool Validate(string _ValidateString, enumValidateType _ValidateType)
        {
            //对单引号替换掉
            _ValidateString = _ValidateString.Replace("'", "‘");
            // The single quote is swapped for ‘ before any pattern runs, and a null input has
            // already thrown at that Replace call. Every failed match breaks out of the switch and
            // returns false.
            switch (_ValidateType)
            {
                case enumValidateType.Number:
                    if (Regex.IsMatch(_ValidateString, @"^[0-9]+$"))
                        return true;
                    break;
                case enumValidateType.Phone:
                    if (Regex.IsMatch(_ValidateString, @"^(\d{3,4}-)?\d{6,8}$"))
                        return true;
                    break;
                case enumValidateType.HandSet:
                    if (Regex.IsMatch(_ValidateString, @"^(1)\d{10}$"))
                        return true;
                    break;
                case enumValidateType.IdCard:
                    // The input must be seventeen digits followed by a digit or an uppercase X; a
                    // trailing lowercase x fails.
                    if (Regex.IsMatch(_ValidateString, @"^\d{17}(?:\d|X)$"))
                        return true;
                    break;
                case enumValidateType.Date:
                    // Only the shape is checked, so "9999-99-99" passes.
                    if (Regex.IsMatch(_ValidateString, @"^\d{4}-\d{1,2}-\d{1,2}$"))
                        return true;
                    break;
                case enumValidateType.Decimal:
                    if (Regex.IsMatch(_ValidateString, @"^(0|\d+)(\.\d+)?$"))
                        return true;
                    break;
                case enumValidateType.PostMunber:
                    // The pattern has no end anchor, so any string that starts with six digits,
                    // such as "1234567", passes.
                    if (Regex.IsMatch(_ValidateString, @"^\d{6}"))
                        return true;
                    break;
                case enumValidateType.EMail:
                    if (Regex.IsMatch(_ValidateString, @"^[\w-]+(\.[\w-]+)*@[\w-]+(\.[\w-]+)+$"))
                        return true;
                    break;
                case enumValidateType.NegNumber:
                    // Accepts whole numbers without a leading zero, 0, decimals and negatives of
                    // either: "-5" and "0.5" pass, while "05" and "-0" fail.
                    if (Regex.IsMatch(_ValidateString, @"^[1-9]\d*$|^\d+\.\d+$|^0$|^-\d+\.\d+$|^-[1-9]\d*$"))
                        return true;
                    break;
                case enumValidateType.Yzm6:
                    if (Regex.IsMatch(_ValidateString, @"^\d{6}$"))
                        return true;
                    break;
                case enumValidateType.SocialCreditCode:
                    if (IsNumAndEnCh(_ValidateString))
                        return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// 判断是不是统一社会信用代码
        /// </summary>
        /// <param name="input">要验证的编码</param>
        /// <returns>true是符合，false是不合符</returns>
        public static bool IsNumAndEnCh(string input)
        {
            // Matches either 18 characters (two from the code alphabet, six digits, ten from the
            // alphabet) or 15 digits not starting with 0, without verifying the check character.
            // Only strings that fail this pattern reach CheckSocialCreditCode. The pattern is
            // case-sensitive, so lowercase letters fall through to the checksum, which uppercases
            // its input. A null input throws from IsMatch.
            string pattern = "^([0-9A-HJ-NPQRTUWXY]{2}\\d{6}[0-9A-HJ-NPQRTUWXY]{10}|[1-9]\\d{14})$";
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(pattern);
            bool flag = reg.IsMatch(input);
            if (!flag)
            {
                flag = CheckSocialCreditCode(input);
            }
            return flag;
        }


        /// <summary>
        /// Codes that CheckSocialCreditCode accepts before the check-character test; the match is
        /// exact, made after the input is uppercased.
        /// </summary>
        private static IList<string> _whiteList = new List<string>
        {
        "91510100780134XXXX",
        "91350100M0000TXXXX",
        "91350100M0001TXXXX"
        };

        /// <summary>
        /// 检查统一社会信用编码
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool CheckSocialCreditCode(string code)
        {
            // A null code gives a null length, which is not 18, so it returns false here without
            // throwing.
            if (code?.Length != 18)
                return false;
            code = code.ToUpper();

            if (_whiteList.Contains(code))
                return true;

            var wi = new[] { 1, 3, 9, 27, 19, 26, 16, 17, 20, 29, 25, 13, 8, 24, 10, 30, 28 };
            const string str = "0123456789ABCDEFGHJKLMNPQRTUWXY";
            // Any of the first 17 characters outside the 31-character alphabet gives false. The
            // last character is not checked here; if it is outside the alphabet, the final
            // comparison simply fails.
            if (code.Take(17).Any(ch => str.IndexOf(ch) < 0))
                return false;
            // Each of the first 17 characters is replaced by its index in str and multiplied by
            // the weight at the same position, and the products are summed.
            var sum = wi.Select((p, i) => p * str.IndexOf(code[i])).Sum();
            // The check index is (31 − sum mod 31) mod 31. For example, sum 100 gives 100 mod 31 =
            // 7, index 24, character 'Q'; sum 62 gives index 0, character '0'.
            var c18 = (sum % 31 == 0) ? 0 : (31 - sum % 31);
            return str[c18] == code.Last();
        }
    }
}
