using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Xml.Serialization;

namespace Proxy
{
    /// <summary>
    /// One synchronous POST to {UrlServico}{servico}/{metodo}, with XmlSerializer both ways. A
    /// transport failure or a status other than 200 throws.
    /// </summary>
    public abstract class ServicoClient
    {
        /// <summary>
        /// Shared by every client so connections are reused. An HttpClient per call can run out of
        /// sockets.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();
        private readonly string _url;

        protected ServicoClient(string servico)
        {
            // UrlServico is read here, so a change to it reaches only clients created afterwards,
            // which the tests rely on.
            _url = ConfigurationManager.AppSettings["UrlServico"] + servico + "/";
        }

        protected TResposta Enviar<TResposta>(string metodo, object argumento)
        {
            MemoryStream corpo = new MemoryStream();
            // A null argument sends an empty body, as GetVersion does.
            if (argumento != null)
                new XmlSerializer(argumento.GetType()).Serialize(corpo, argumento);

            // Blocks the calling thread until the answer arrives. A refused connection throws
            // HttpRequestException here.
            using (HttpResponseMessage resposta = http.PostAsync(_url + metodo, new ByteArrayContent(corpo.ToArray())).GetAwaiter().GetResult())
            {
                if (resposta.StatusCode != HttpStatusCode.OK)
                    throw new WebException("O serviço respondeu " + (int)resposta.StatusCode + " a " + metodo + ".");

                using (Stream stream = resposta.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                {
                    return (TResposta)new XmlSerializer(typeof(TResposta)).Deserialize(stream);
                }
            }
        }
    }
}
