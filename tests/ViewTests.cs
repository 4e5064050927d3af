/*
 * Tests CaraterizacaoTurma's summary of regular class 1, processes 1001 to 1003, for the fixture
 * year after answers are saved for two of its students. xUnit creates a new instance for each
 * test, so this constructor saves the answers and rebuilds the view before every test.
 */
using System.Collections.Generic;
using System.Linq;
using Caracterizacao.Config;
using Caracterizacao.Helpers;
using Caracterizacao.ObjectPersister;
using Caracterizacao.ViewLogic;
using InovarMais.Core.Shared;
using Xunit;

namespace Caracterizacao.Tests
{
    [Collection("School")]
    public class ViewTests
    {
        readonly CaraterizacaoTurma turma;

        public ViewTests(School school)
        {
            var id = new ConfigService(School.Ano).GetQuestionarioOuModelo("0").ID;
            // 1001's health problems are a JSON array naming Alergia(s) twice, and its Saúde
            // answer is lowercase; 1002 gives a plain string and Sim.
            DadosExtraService.SaveExtras("1001", School.Ano, new List<LinhaDadosExtra>
            {
                new LinhaDadosExtra { Propriadade = "Problemas de saúde", Resposta = "[\"Alergia(s)\",\"Asma\",\"Alergia(s)\"]" },
                new LinhaDadosExtra { Propriadade = "Saúde", Resposta = "sim" },
            });
            DadosExtraService.SaveExtras("1002", School.Ano, new List<LinhaDadosExtra>
            {
                new LinhaDadosExtra { Propriadade = "Problemas de saúde", Resposta = "Alergia(s)" },
                new LinhaDadosExtra { Propriadade = "Saúde", Resposta = "Sim" },
            });
            turma = new CaraterizacaoTurma(school.Cnn[BdItem.Ident], school.Cnn[BdItem.Misi], school.Cnn[BdItem.Regular],
                school.Cnn[BdItem.Profissional], school.Cnn[BdItem.Recorrente], new[] { 1001, 1002, 1003 }, School.Ano, TipoDeEnsino.Regular, id, 1);
        }

        [Fact]
        public void ClassLinesCountAnswersByCategory()
        {
            var linhas = turma.GetLines();

            Assert.DoesNotContain(linhas, h => h.Categoria == "Enquadramento");
            var alunos = linhas.Single(h => h.Categoria == "Dados dos Alunos").ListaDeLinhas;
            var saude = alunos.Single(l => l.Items.Any(i => i.Item1 == "Sim") && l.Legenda == "Tens problemas de saúde?");
            // Saúde counts 2, from sim and Sim. Alergia(s) counts 2 though it appears three times:
            // twice in 1001's array and once for 1002.
            Assert.Equal(2, saude.Items.Single(i => i.Item1 == "Sim").Item2);
            var problemas = alunos.Single(l => l.Items.Any(i => i.Item1 == "Asma")).Items;
            Assert.Equal(2, problemas.Single(i => i.Item1 == "Alergia(s)").Item2);
            Assert.Equal(1, problemas.Single(i => i.Item1 == "Asma").Item2);
        }

        [Fact]
        public void CountsGroupIntervalsAndOptions()
        {
            // Each key and value pair is a range: 10 to 12 takes the ages 12 and 12, a range with
            // equal ends is labelled by one number, and a reversed range keeps its label and
            // counts 0.
            Assert.Equal(new[] { ("[10 , 12]", 2), ("14", 1), ("[13 , 12]", 0) },
                turma.Conta("Idade 15 Set", new Dictionary<string, string> { ["10"] = "12", ["14"] = "14", ["13"] = "12" }).Select(t => (t.Item1, t.Item2)));
            // Given options keep their spelling while SIM matches both stored spellings; an empty
            // option list counts each value found under a lowercase label, and OrderBy removes any
            // dependence on their order.
            Assert.Equal(new[] { ("SIM", 2), ("Talvez", 0) },
                turma.Conta("Saúde", new List<string> { "SIM", "Talvez" }).Select(t => (t.Item1, t.Item2)));
            Assert.Equal(new[] { ("feminino", 2), ("masculino", 1) },
                turma.Conta("Sexo", new List<string>()).Select(t => (t.Item1, t.Item2)).OrderBy(t => t.Item1));
            // 38 / 3 is the mean of the ages 12, 12 and 14; Sexo holds no numbers, so ListaValor
            // gives nothing.
            Assert.Equal(38.0 / 3, turma.ListaValor("Idade 15 Set").Average(), 6);
            Assert.Empty(turma.ListaValor("Sexo"));
        }

        [Fact]
        public void StudentViewJoinsEnrolmentAndAnswers()
        {
            var aluno = turma.GetCaraterizacaoAluno("1001");

            // The answer keeps the spelling it was saved with, Sexo is filled though 1001 saved no
            // such answer, and an unknown process gives an empty result.
            Assert.Equal("sim", aluno["Saúde"]);
            Assert.Equal("Feminino", aluno["Sexo"]);
            Assert.Empty(turma.GetCaraterizacaoAluno("4444"));
            Assert.Contains("Nº de retenções", turma.ListaPropriadades());
        }
    }
}
