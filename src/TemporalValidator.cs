using System;
using System.IO;
using UnityEngine;

/// <summary>
/// t_valid.dat holds the last month seen (1 to 12) on the first line and the months counted so far
/// on the second. key.dat is written once the count exceeds durac_tempo_meses.
/// </summary>
public class TemporalValidator : MonoBehaviour
{
    private string validationFilePath;
    private string keyFilePath;

    void Start()
    {
        // Configura os caminhos dos arquivos
        if (Application.isEditor)
        {
            // No Editor do Unity, os arquivos ficam na pasta do projeto
            validationFilePath = Path.Combine(Application.dataPath, "..", "t_valid.dat");
            keyFilePath = Path.Combine(Application.dataPath, "..", "key.dat");
        }
        else
        {
            // No build, o arquivo de validação fica na pasta Data e a chave na pasta de trabalho
            validationFilePath = Path.Combine(Application.dataPath, "t_valid.dat");
            // This path is relative to the working directory, not to the executable.
            keyFilePath = "./key.dat";
        }
        
        ValidateTemporalAccess();
    }

    [Tooltip("Tempo de utilização do programa em meses")]
    public int durac_tempo_meses = 2;


    private void ValidateTemporalAccess()
    {
        try
        {
            // Verifica se o arquivo existe
            if (!File.Exists(validationFilePath))
            {
                Debug.LogError("Arquivo de validação não encontrado: " + validationFilePath);
                return;
            }

            // Lê o conteúdo do arquivo
            string[] lines = File.ReadAllLines(validationFilePath);
            
            if (lines.Length < 2)
            {
                Debug.LogError("Arquivo de validação com formato inválido.");
                return;
            }

            // Non-numeric lines throw here. The exception is logged below, and no key file is
            // written.
            int mesAnterior = int.Parse(lines[0].Trim());
            int mesesPassados = int.Parse(lines[1].Trim());

            // Obtém o mês atual
            int mesAtual = DateTime.Now.Month;
            bool arquivoAtualizado = false;

            // Only month numbers are compared, so a gap of a whole year adds nothing. For example,
            // stored 11 and current 2 adds 12 - 11 + 2 = 3, and stored 3 and current 5 adds 2.
            if (mesAtual > mesAnterior)
            {
                mesesPassados += (mesAtual - mesAnterior);
                arquivoAtualizado = true;
            }
            else if (mesAtual < mesAnterior)
            {
                // calcula a diferença do mês anterior para o ano 12 e soma os meses passados
                mesesPassados += (12 - mesAnterior) + mesAtual;
                arquivoAtualizado = true;
            }

            // Atualiza o arquivo se necessário
            if (arquivoAtualizado)
            {
                File.WriteAllText(validationFilePath, $"{mesAtual}\n{mesesPassados}");
                Debug.Log($"Arquivo de validação atualizado. Meses passados: {mesesPassados}");
            }

            // Verifica se o limite de meses foi ultrapassado
            if (mesesPassados > durac_tempo_meses)
            {
                // Cria o arquivo key.dat
                CreateKeyFile();
                
                Debug.LogError("ACESSO NEGADO: Limite de tempo excedido.");
            }
            else
            {
                Debug.Log($"Validação OK. Meses passados: {mesesPassados}");
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Erro ao validar acesso temporal: " + e.Message);
        }
    }

    private void CreateKeyFile()
    {
        try
        {
            string numero = GenerateVerificationNumber();
            string keyContent = $"SEM PERMISSÃO PARA ABRIR O ARQUIVO.\nEM CASO DE PROBLEMAS, ENTRE EM CONTATO COM O ADMINISTRADOR DO RADAR E INFORME SEU NÚMERO DE VERIFICAÇÃO:\n{numero}";
            
            File.WriteAllText(keyFilePath, keyContent);
            Debug.Log("Arquivo key.dat criado em: " + keyFilePath);
        }
        catch (Exception e)
        {
            Debug.LogError("Erro ao criar arquivo key.dat: " + e.Message);
        }
    }

    private string GenerateVerificationNumber()
    {
        // Combina informações únicas do dispositivo e data atual
        string dataUnica = SystemInfo.deviceUniqueIdentifier + "-" + DateTime.Now.ToString("yyyyMMdd");
        
        // Gera um número hash simples dessa data
        int hash = dataUnica.GetHashCode();
        
        // Garante valor positivo e converte para hexadecimal
        string numeroVerificacao = Math.Abs(hash).ToString("X8");
        
        return numeroVerificacao;
    }
}
