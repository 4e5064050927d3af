using System;
using System.Collections.Generic;
using System.IO;
using Caracterizacao.Config;
using InovarMais.Core.Shared;
using ServiceStack.Text;
using Stubs;
using Xunit;

namespace Caracterizacao.Tests
{
    /// <summary>
    /// The example's school in fresh stand-in databases, with a few more rows: a secondary student
    /// with graded subjects and Portuguese as a non-native language, passing basic grades, one of them
    /// decimal, a school path entry, a vocational 12º student who repeated that year, and two old flat
    /// question lists, kept where an older installation stored them, for the migrations. Connection
    /// strings and the run-once migration flag are shared by the whole process, so every test runs in
    /// this one collection.
    /// </summary>
    public class School
    {
        public const int Ano = Program.Ano;
        public const int AnoMigrado = 2000;
        public readonly Dictionary<BdItem, string> Cnn;

        public School()
        {
            Cnn = StandInDatabase.Create(Path.Combine(Path.GetTempPath(), "caracterizacao-tests-" + Guid.NewGuid().ToString("N")));
            Program.Seed();
            var escola = BdItem.Regular;
            StandInDatabase.Insert(BdItem.Saga, "I_IdentAluno", 7, 1004, "Gil Costa", "M", "2009-12-31", null, null, 1, 1, 1, 1, 1, 1, 1);
            StandInDatabase.Insert(BdItem.Saga, "D_NomeAnoEscolar", 15, "11º", "11º ano");
            StandInDatabase.Insert(BdItem.Saga, "D_PercursoEscolarAluno", 2, 11, Ano - 1);
            StandInDatabase.Insert(escola, "M_Turma", 4, Ano, 15);
            StandInDatabase.Insert(escola, "M_Turma", 5, Ano - 1, 14);
            StandInDatabase.Insert(escola, "M_Matricula", 16, 5, 7, 14, 1, null, null, 0, 0, 0, 0, 0);
            StandInDatabase.Insert(escola, "M_Matricula", 17, 4, 7, 15, 1, null, null, 0, 0, 0, 0, 0);
            StandInDatabase.Insert(escola, "M_LinhaMatricula", 60, 16, 1, 1);
            StandInDatabase.Insert(escola, "M_LinhaMatricula", 61, 16, 2, 1);
            StandInDatabase.Insert(escola, "C_Disciplina", 3, "Português Língua Não Materna");
            StandInDatabase.Insert(escola, "C_MatrizCurricular", 3, 3, 0);
            StandInDatabase.Insert(escola, "M_OfertaCurricular", 3, 3);
            StandInDatabase.Insert(escola, "M_OfertaTurno", 3, 3);
            StandInDatabase.Insert(escola, "M_LinhaMatricula", 70, 17, 3, 1);
            StandInDatabase.Insert(escola, "M_LinhaMatriculaNotas", 2, 60, 3, "8", 0);
            StandInDatabase.Insert(escola, "M_LinhaMatriculaNotas", 3, 61, 3, "9", 0);
            StandInDatabase.Insert(escola, "M_LinhaMatriculaNotasSecundario", 1, 2, 2);
            StandInDatabase.Insert(escola, "M_LinhaMatriculaNotasSecundario", 2, 3, 1);
            StandInDatabase.Insert(escola, "M_LinhaMatricula", 41, 4, 2, 1);
            StandInDatabase.Insert(escola, "M_LinhaMatriculaNotas", 4, 41, 3, "3", 0);
            StandInDatabase.Insert(escola, "M_LinhaMatricula", 42, 4, 3, 1);
            StandInDatabase.Insert(escola, "M_LinhaMatriculaNotas", 5, 42, 3, "3.5", 0);

            StandInDatabase.Insert(BdItem.Saga, "I_IdentAluno", 8, 2002, "Helena Dias", "F", "2007-04-10", null, null, 1, 1, 1, 1, 1, 1, 1);
            var profissional = BdItem.Profissional;
            StandInDatabase.Insert(profissional, "D_NomeAnoEscolar", 16, "12º", "12º ano");
            for (int i = 3; i <= 4; i++)
            {
                StandInDatabase.Insert(profissional, "M_Turma", i, i == 3 ? Ano : Ano - 1, 16);
                StandInDatabase.Insert(profissional, "M_OfertaCurricular", i, i, 1);
                StandInDatabase.Insert(profissional, "M_OfertaTurno", i, i);
                StandInDatabase.Insert(profissional, "M_Matricula", i, 8, 2, "<S/D>", 0, i - 3, 1, 1);
                StandInDatabase.Insert(profissional, "M_LinhaMatricula", 10 + i, i, i, 1);
            }
            StandInDatabase.Insert(BdItem.Saga, "_ModelPressistence", "Caraterizacao#" + AnoMigrado, JsonSerializer.SerializeToString(new List<Pergunta>
            {
                new Pergunta { Categoria = "Saúde", Propriadade = "Medicação", Ativo = true },
                new Pergunta { Categoria = "Família", Propriadade = "Irmãos", Ativo = true },
                new Pergunta { Categoria = "Saúde", Propriadade = "Alergias", Ordem = 2, Ativo = true },
            }));
            StandInDatabase.Insert(BdItem.Saga, "_ModelPressistence", "Caraterizacao#" + (AnoMigrado + 1), JsonSerializer.SerializeToString(new List<Pergunta>
            {
                new Pergunta { Categoria = "Saúde", OrdemDaCategoria = 1, Propriadade = "Medicação", Ordem = 1, Ativo = true },
            }));

            // The first library call, as in a new installation, on a store that has no table yet.
            new ConfigService(AnoMigrado);
        }
    }

    [CollectionDefinition("School")]
    public class SchoolCollection : ICollectionFixture<School>
    {
    }
}
