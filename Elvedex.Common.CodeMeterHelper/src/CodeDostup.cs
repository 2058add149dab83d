/*
 * Wraps the CodeMeter Api to open and release a license entry, to register application text
 * through dynamic access, and to scan reachable servers for their license clusters and users.
 * AccessOpen and AccessClose are used as a pair: a caller opens a handle, queries it, then
 * releases it. Failures become exceptions whose message comes from CodeStickError, which reads the
 * Api's last error code, so it has to run right after the failing call.
 * FoundNetworkServerAndLicenses builds one CodeServer per address, fills its CodeLicenses and
 * their CodeCorresponding users, and stores per-server errors in ErrorText instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using CodeMeter;
using Elvedex.Common.CodeMeterHelper.Model;

namespace Elvedex.Common.CodeMeterHelper
{
    public class CodeDostup
    {
        /// <summary>Получение доступа к ключу.</summary>
        /// <param name="key">Идентификаторы проекта.</param>
        /// <returns>Возвращает дескриптор или ошибку.</returns>
        public static HCMSysEntry AccessOpen(CodeFirmProduct key)
        {
            var cms = new Api();
            // Requests local and station-share access for the key's firm and product codes;
            // FeatureCode is assigned below only when the key has one.
            var cma = new CmAccess()
                {
                    Ctrl = CmAccess.Option.CM_ACCESS_LOCAL |
                           CmAccess.Option.CM_ACCESS_STATIONSHARE,
                    FirmCode = key.FirmCode,
                    ProductCode = key.ProductCode,
                };

            if (key.FeatureCode != null) //Устанавливаем FatureCode (если пользователь его указал в макросе класса)
                cma.FeatureCode = key.FeatureCode.Value;

            // Tries a CM_ACCESS_LICENSE entry first and falls back to CM_ACCESS_CMACTLICENSE only
            // when that returns null; the caller owns the returned handle and must pass it to
            // AccessClose.
            var hcmEntry = cms.CmAccess(CmAccessOption.CM_ACCESS_LICENSE, cma) ??
                           cms.CmAccess(CmAccessOption.CM_ACCESS_CMACTLICENSE, cma);

            if (hcmEntry == null)
            {
                // The message is built before any other Api call so that CodeStickError still sees
                // this failure's error code, e.g. "CmAccess 10:20" followed by the code and text.
                throw new Exception(CodeStickError.Error("CmAccess " + key.FirmCode + ":" + key.ProductCode));
            }
            return hcmEntry;
        }

        /// <summary>Закрытие доступа к ключу.</summary>
        /// <param name="hcmEntry">Дескриптор.</param>
        public static void AccessClose(HCMSysEntry hcmEntry)
        {
            var cms = new Api();
            // A failed release throws, so a caller that closes inside a query sequence loses its
            // query result when the release fails.
            if (!cms.CmRelease(hcmEntry))
                throw new ApplicationException(CodeStickError.Error("CmRelease"));
        }

        /// <summary>
        /// Запись параметра ApplicationInformation.
        /// </summary>
        /// <param name="key">Идентификаторы проекта.</param>
        /// <param name="applicationInformation">ApplicationInformation, который нужно записать.</param>
        /// <param name="smashText">Указывает разбивать ли на части информация, если она больше 128 символов.</param>
        /// <param name="maxLifeTime">Время действия лицензии.</param>
        public static void AccessWithSendApplicationInformation(CodeFirmProduct key, string applicationInformation, bool smashText, uint maxLifeTime)
        {
            var cms = new Api();

            var parts = new List<byte[]>();

            // With smashText the UTF-8 bytes are cut into 128-byte pieces by GetValue; otherwise
            // the whole text is sent as one part.
            if (smashText)
                parts = GetValue(applicationInformation);
            else
                parts.Add(System.Text.Encoding.UTF8.GetBytes(applicationInformation));

            // Each part is sent in its own dynamic access, decoded back to a string as the
            // credential's user-defined text.
            for (var i = 0; i < parts.Count; i++)
            {
                var cma = new CmAccess2()
                    {
                        Credential = new CmCredential
                            {
                                UserDefinedText = System.Text.Encoding.UTF8.GetString(parts[i]),
                                MaxLifeTime = maxLifeTime
                            },
                        Ctrl = CmAccess.Option.CM_ACCESS_LOCAL |
                               CmAccess.Option.CM_ACCESS_STATIONSHARE,
                        FirmCode = key.FirmCode,
                        ProductCode = key.ProductCode,
                    };

                // Makes one CM_ACCESS_CMDYNAMIC access per part, all with the same lifetime; the
                // loop stops with an exception at the first null handle, and any parts before it
                // have already been sent.
                var hcmEntry = cms.CmAccess2(CmAccessOption.CM_ACCESS_CMDYNAMIC, cma);

                if (hcmEntry == null)
                    throw new ApplicationException(CodeStickError.Error("CmAccess Application Information"));
            }
        }

        /// <summary>
        /// Создаёт массив строк для записи и связывания параметра ApplicationInformation.
        /// </summary>
        /// <param name="applicationInformation">Строка, которую нужно разбивать.</param>
        /// <returns>Возвращает массив строк.</returns>
        private static List<byte[]> GetValue(string applicationInformation)
        {
            var result = new List<byte[]>();

            var applicationInformationBytes = System.Text.Encoding.UTF8.GetBytes(applicationInformation);

            // Steps through full 128-byte blocks, and when the next block would no longer fit,
            // copies the tail after the current block into one more 128-byte array. Example: 300
            // bytes give blocks at 0 and 128; at i = 128 the test 256 > 172 is true, so a third
            // array gets the 44 remaining bytes and the rest of it stays zero.
            for (var i = 0; i <= applicationInformationBytes.Length - 128; i += 128)
            {
                result.Add(new byte[128]);
                Array.Copy(applicationInformationBytes, i, result[result.Count - 1], 0, 128);
                if (i + 128 > applicationInformationBytes.Length - 128)//если последняя строка
                {
                    result.Add(new byte[128]);
                    Array.Copy(applicationInformationBytes, i + 128, result[result.Count - 1], 0, (applicationInformationBytes.Length - (i + 128)));
                }
            }

            // Below 128 bytes the loop bound is negative from the start, so the whole byte array,
            // even an empty one, becomes the only part.
            if (result.Count == 0)//строка короче 128 байт
                result.Add(applicationInformationBytes);

            return result;
        }

        /// <summary>
        /// Метод производит поиск серверов и лицензий.
        /// </summary>
        /// <returns>Возвращает информацию о лицензии/лицензиях и сервере/серверах.</returns>
        public static List<CodeServer> FoundNetworkServerAndLicenses()
            {
            var cms = new Api();

            // Runs a broadcast search first; its result is not read, and the addresses come from
            // the TCP/IP query that follows.
            cms.CmGetServers(CmGetServersOption.CM_GETSERVERS_BROADCAST);

            var serversIPAddr = new List<string>();//Список найденных серверов

            int addresses_needed;
            {
                // Returns the first address and, through addresses_needed, the number of further
                // addresses to fetch with CM_GETSERVERS_NEXT.
                var firstNetServer = cms.CmGetServers(CmGetServersOption.CM_GETSERVERS_TCPIP | CmGetServersOption.CM_GETSERVERS_RETURN_Addresses, out addresses_needed);//Количество серверов найденных по NEXT
                if (firstNetServer.Length != 0)
                {
                    serversIPAddr.Add(firstNetServer[0]);
                }
            }
            
            // Each NEXT call yields one more address; an empty result is skipped and does not end
            // the loop.
            for (var i = 0; i < addresses_needed; ++i)
            {
                var nextServer = cms.CmGetServers(CmGetServersOption.CM_GETSERVERS_NEXT);
                if (nextServer.Length != 0)
                {
                    serversIPAddr.Add(nextServer[0]);
                }
            }

            // The local machine is always probed last, whether or not the network search found
            // anything.
            serversIPAddr.Add("127.0.0.1");

            var servers = new List<CodeServer>();

            foreach (var ipAddr in serversIPAddr)
            {
                var cmContext = new CmAccess { Ctrl = CmAccess.Option.CM_ACCESS_NETWORK_ADDRESS }; //Создаем переменную для доступа

                HCMSysEntry syssub;
                try
                {
                    var ipAdressAndFirewall = ipAddr.EndsWith("\0") ? ipAddr.Substring(0, ipAddr.LastIndexOf("\0")) : ipAddr;
                    
                    var ipAddress = IPAddress.Parse(ipAdressAndFirewall); 

                    cmContext.IPv4Address = ipAddress;
                    // The CodeServer is added before any access attempt, so the error paths below
                    // reach it as servers[servers.Count-1].
                    servers.Add(new CodeServer(ipAddress));
                }
                catch (Exception ex)
                {
                    // An address that cannot be parsed aborts the whole scan, including servers
                    // already collected.
                    throw new Exception(string.Format("Failed to parse IP: {0}", ipAddr), ex);
                }

                // Loopback is opened as a license entry and every other address as a subsystem
                // entry.
                if (ipAddr == "127.0.0.1")
                {
                    syssub = cms.CmAccess(CmAccessOption.CM_ACCESS_LICENSE, cmContext);
                }
                else
                {
                    syssub = cms.CmAccess(CmAccessOption.CM_ACCESS_SUBSYSTEM, cmContext);
                }

                // A server that cannot be opened keeps its error text and an empty license list;
                // no handle exists, so nothing is released.
                if (syssub == null)
                {
                    servers[servers.Count-1].ErrorText = CodeStickError.Error("CmAccess(SubSystem)");
                    continue;
                }
                var cmNetInfoClusterArrayGet = cms.CmGetInfo(syssub, CmGetInfoOption.CM_GEI_NetInfoCluster) as CmNetInfoCluster[];

                // An empty result counts as an error only when the Api also reports a nonzero last
                // error; a later failure overwrites this ErrorText.
                if (cmNetInfoClusterArrayGet.Length == 0 && cms.CmGetLastErrorCode() != 0)
                {
                    servers[servers.Count - 1].ErrorText = CodeStickError.Error("CmGetInfo(NetInfoCluster)");
                }

                var cmNetInfoUserExt = cms.CmGetInfo(syssub, CmGetInfoOption.CM_GEI_NetInfoUserExt) as CmNetInfoUserExt[];

                if (cmNetInfoUserExt.Length == 0 && cms.CmGetLastErrorCode() != 0)
                {
                    servers[servers.Count - 1].ErrorText = CodeStickError.Error("CmGetInfo(NetInfoUser)");

                }


                // Builds one CodeLicenses per cluster and attaches the users whose Serial,
                // FirmCode and ProductItemRef equal the cluster's.
                for (var NetInfoCluster = 0; NetInfoCluster < cmNetInfoClusterArrayGet.Length; ++NetInfoCluster)//добавляем информацию о лицензиях
                {
                    var license = new CodeLicenses
                        (
                            cmNetInfoClusterArrayGet[NetInfoCluster].FirmCode,
                            cmNetInfoClusterArrayGet[NetInfoCluster].ProductCode,
                            cmNetInfoClusterArrayGet[NetInfoCluster].FeatureMap,
                            cmNetInfoClusterArrayGet[NetInfoCluster].TotalLicenses,
                            cmNetInfoClusterArrayGet[NetInfoCluster].UsedLicenses,
                            cmNetInfoClusterArrayGet[NetInfoCluster].FreeLicenses,
                            cmNetInfoClusterArrayGet[NetInfoCluster].ExclusiveLicenses,
                            cmNetInfoClusterArrayGet[NetInfoCluster].LicenseQuantity,
                            cmNetInfoClusterArrayGet[NetInfoCluster].StationShareLicenses,
                            cmNetInfoClusterArrayGet[NetInfoCluster].UserLimitLicenses,
                            cmNetInfoClusterArrayGet[NetInfoCluster].NoUserLimitLicenses,
                            cmNetInfoClusterArrayGet[NetInfoCluster].ProductItemRef,
                            cmNetInfoClusterArrayGet[NetInfoCluster].Mask,
                            cmNetInfoClusterArrayGet[NetInfoCluster].Serial
                        );
                    
                    for (var CorrespondingUser = 0; CorrespondingUser < cmNetInfoUserExt.Length; ++CorrespondingUser)
                    {
                        if (cmNetInfoClusterArrayGet[NetInfoCluster].Serial == cmNetInfoUserExt[CorrespondingUser].Serial &&
                            cmNetInfoClusterArrayGet[NetInfoCluster].FirmCode == cmNetInfoUserExt[CorrespondingUser].FirmCode &&
                            cmNetInfoClusterArrayGet[NetInfoCluster].ProductItemRef== cmNetInfoUserExt[CorrespondingUser].ProductItemRef)//добавляем информацию о пользователе
                        {
                            var mode = "";
                            // Maps access mode values to names: 256 is NoUserLimit, 512 is
                            // Exclusive and 768 is StationShare; any other value is reported as
                            // UserLimit.
                            switch (cmNetInfoUserExt[CorrespondingUser].AccessMode)
                            {
                                case 256:
                                    mode = "NoUserLimit";
                                    break;
                                case 512:
                                    mode = "Exclusive";
                                    break;
                                case 768:
                                    mode = "StationShare";
                                    break;
                                default:
                                    mode = "UserLimit";
                                    break;
                            }
                            
                            license.Corresponding.Add(new CodeCorresponding
                                (
                                    cmNetInfoUserExt[CorrespondingUser].ID,
                                    mode,
                                    cmNetInfoUserExt[CorrespondingUser].ClientAddress,
                                    cmNetInfoUserExt[CorrespondingUser].FirmCode,
                                    cmNetInfoUserExt[CorrespondingUser].ProductCode,
                                    cmNetInfoUserExt[CorrespondingUser].ProductItemRef,
                                    cmNetInfoUserExt[CorrespondingUser].Mask,
                                    cmNetInfoUserExt[CorrespondingUser].Serial,
                                    cmNetInfoUserExt[CorrespondingUser].Credential.UserDefinedText,
                                    cmNetInfoUserExt[CorrespondingUser].Credential.Username
                                ));
                        }
                    }
                    servers[servers.Count-1].Licenses.Add(license);
                }
                // Releases this server's handle once its data is copied; AccessClose throws if the
                // release fails.
                AccessClose(syssub);
            }
            return servers;
        }
    }
}
