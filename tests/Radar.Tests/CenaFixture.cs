using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Radar.Tests
{
    /// <summary>
    /// A cena que o início monta (Cena.Montar), uma só vez, numa pasta de trabalho com cópias dos dados. As classes
    /// de teste da coleção "Cena" a compartilham: cada cena ocupa um núcleo com a thread de persistência da imagem.
    /// </summary>
    public class CenaFixture
    {
        // O Manager da cena atual (reset_radar monta outra)
        public GameObject manager => GameObject.FindGameObjectWithTag("Manager");
        // O que a montagem e os primeiros quadros (Awake e Start de todos os scripts) escreveram no log
        public readonly string log_inicio;

        public CenaFixture()
        {
            string pasta = Path.Combine(Path.GetTempPath(), "radar-testes-" + Environment.ProcessId);
            if (Directory.Exists(pasta)) Directory.Delete(pasta, true);
            Cena.Pasta(pasta);
            TextWriter erro = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(TextWriter.Synchronized(log));
            try
            {
                Cena.Montar();
                Passos(2);
            }
            finally { Console.SetError(erro); }
            log_inicio = log.ToString();
        }

        public T Script<T>() => manager.GetComponent<T>();

        /// <summary>Roda n quadros de 0,02 s, cada um seguido da ação de entrada pendente dos comandos (Program.Executar).</summary>
        public void Passos(int n)
        {
            for (int i = 0; i < n; i++)
            {
                HostLoop.Step(0.02f);
                Program.Acao();
            }
        }
    }

    [CollectionDefinition("Cena")]
    public class CenaColecao : ICollectionFixture<CenaFixture> { }
}
