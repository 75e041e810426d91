/*
 * Validates ServiceConnection records with FluentValidation, grouping the rules into three named
 * rule sets for insert, update and delete. Insert and update share the required-field checks and a
 * case-insensitive name uniqueness check. Delete instead requires that no Service still points at
 * the connection. The database checks each open their own LiteDB connection and dispose of it when
 * the check ends.
 */
using System;
using FluentValidation;
using SyteVel.Client.InfrasLiteDb;
using SyteVel.Services.Domain.Repositories;
using SyteVel.Client.ServicesConnection;
using LiteDB;

namespace SyteVel.Services.Domain.Validations
{
    public class ServiceConnectionValidator : AbstractValidator<ServiceConnection>
    {
        public ServiceConnectionValidator()
        {
            // The rule-set names are the enum member names as strings, so callers must ask for one
            // by that exact name. Since every rule here sits inside a rule set, validating without
            // naming one runs no rules.
            RuleSet(Enums.ApplyTo.Post.ToString(), () =>
            {
                ValidateOnInsert();
            });

            RuleSet(Enums.ApplyTo.Put.ToString(), () =>
            {
                ValidateOnUpdate();
            });

            RuleSet(Enums.ApplyTo.Delete.ToString(), () =>
            {
                ValidateOnDelete();
            });
        }

        private void ValidateOnDelete()
        {
            RuleFor(x => x.Id).NotEmpty().WithMessage("É necessário informar o ID para deletar o registro!");

            // The rule targets the whole object so the predicate can read the Id, and WithName
            // supplies the label shown in the error.
            RuleFor(x => x).Must(x => MustNotExistServices(x)).WithName("Existe serviços vinculados")
                .WithMessage("Existe serviços vinculados a essa conexão, por favor apagar eles primeiro.");
        }

        private bool MustNotExistServices(ServiceConnection x)
        {
            using (var conn = new InfraLiteDb().GetDatabase())
            {
                var services = conn.GetCollection<Service>();

                // Exists is true if any Service references this Id, so negating it lets deletion
                // pass only when none remain.
                return !services.Exists(c => c.ServiceConnectionId == x.Id);
            }
        }

        private void ValidateOnUpdate()
        {
            RuleFor(x => x.Id).NotEmpty().WithMessage("É necessário informar o ID para atualizar o registro!");
            
            ValidateFields();

            ValidateIfNameExists();
        }

        private void ValidateOnInsert()
        {
            // An insert must arrive with no Id, so a request that already carries one fails here.
            RuleFor(x => x.Id).Empty().WithMessage("O registro está preenchido, não será possível adicionar um novo registro!");
            
            ValidateFields();

            ValidateIfNameExists();
        }

        private void ValidateIfNameExists()
        {
            RuleFor(x => x).Must(x => NotExistsName(x)).WithName("Nome da conexão")
                .WithMessage("O nome da conexão ja existe!");
        }

        private bool NotExistsName(ServiceConnection arg)
        {
            // An empty name passes here so that only the NotEmpty rule in ValidateFields reports
            // it, not a duplicate error as well.
            if (string.IsNullOrEmpty(arg.Name))
                return true;

            using (var conn = new InfraLiteDb().GetDatabase())
            {
                var communications = conn.GetCollection<ServiceConnection>();

                // The Id inequality excludes the record itself, so an update that keeps its own
                // name passes. Names are trimmed and compared ignoring case, so " Main " clashes
                // with "main".
                var exists = communications.Exists(x => x.Id != arg.Id &&
                    x.Name.Trim().Equals(arg.Name.Trim(), StringComparison.InvariantCultureIgnoreCase));

                return !exists;
            }
        }

        private void ValidateFields()
        {
            RuleFor(x => x.Name).NotEmpty().WithMessage("É necessário informar o nome da conexão.");

            RuleFor(x => x.DBName).NotEmpty().WithMessage("É necessário informar o banco");
            RuleFor(x => x.DBUser).NotEmpty().WithMessage("É necessário informar o usuário do banco");
            // A password is required on insert (empty Id) or when ChangePassword is set, so an
            // update can leave it out otherwise.
            RuleFor(x => x.DBPassword).NotEmpty().WithMessage("É necessário informar a senha do banco")
                .When(x => x.ChangePassword || string.IsNullOrEmpty(x.Id));
            RuleFor(x => x.DBProvider).NotNull().WithMessage("É necessário informar o provedor da conexão");
            RuleFor(x => x.ServerName).NotEmpty().WithMessage("É necessário informar o servidor da conexão");
            RuleFor(x => x.SAPHost).NotEmpty().WithMessage("É necessário informar o servidor do SAP");
            RuleFor(x => x.SAPUserName).NotEmpty().WithMessage("É necessário informar o usuario do SAP");
            // The SAP password follows the same rule, gated by ChangeSapUserPassword.
            RuleFor(x => x.SAPUserPassword).NotEmpty().WithMessage("É necessário informar a senha do usuario do SAP")
                .When(x => x.ChangeSapUserPassword || string.IsNullOrEmpty(x.Id));
        }
    }
}
