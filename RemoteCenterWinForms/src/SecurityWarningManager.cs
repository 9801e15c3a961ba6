using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RemoteCenterWinForms
{
    internal sealed class SecurityWarningManager
    {
        private readonly Form owner;
        private readonly Dictionary<string, DateTime> lastWarningByTool = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        private bool handlingDetection;

        public SecurityWarningManager(Form owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Only the first tool in the list is handled per call; the flag drops overlapping calls
        /// while one is awaiting the server.
        /// </summary>
        public async Task HandleDetectionAsync(List<string> tools)
        {
            if (handlingDetection || tools == null || tools.Count == 0)
            {
                return;
            }

            string toolName = tools[0];
            // The same tool, compared case-insensitively, is not reported again within 20 seconds
            // of its last warning.
            if (lastWarningByTool.TryGetValue(toolName, out DateTime lastWarning) && DateTime.Now < lastWarning.AddSeconds(20))
            {
                return;
            }

            // The timestamp is stored before the server call, so a failed call still starts the
            // 20-second quiet period.
            lastWarningByTool[toolName] = DateTime.Now;
            handlingDetection = true;

            try
            {
                int violationCount = await SecurityViolationService.IncrementAndGetViolationCountAsync(toolName);

                // A count of 0, as when the license is missing or the server is unreachable, is
                // treated as the first warning.
                if (violationCount <= 1)
                {
                    ShowWarning(
                        "1º aviso de segurança",
                        "Detectamos uma ferramenta de inspeção/debug aberta: " + toolName + ".\n\nPor segurança, feche essa ferramenta imediatamente.\nCaso essa ação se repita, sua licença poderá ser bloqueada.",
                        true);
                    return;
                }

                if (violationCount == 2)
                {
                    ShowWarning(
                        "2º aviso de segurança",
                        "A ferramenta " + toolName + " foi detectada novamente.\n\nEsta é a segunda violação registrada na sua licença.\nSe houver uma terceira tentativa, sua licença será bloqueada automaticamente.",
                        true);
                    return;
                }

                // From the third violation onward monitoring stops before blocking, so no new
                // detection starts during the block.
                SecurityToolDetector.StopMonitoring();

                try
                {
                    await SecurityViolationService.BlockLicenseForDebuggingAsync(toolName);
                    // The local license is cleared only after the server block succeeds; on
                    // failure it is kept and only the app is closed.
                    LicenseManager.ClearLocalLicense();
                    ShowWarning(
                        "Licença bloqueada",
                        "Sua licença foi bloqueada por tentativa de debugging/proxy usando a ferramenta " + toolName + ".\n\nEntre em contato com o suporte para análise.",
                        true);
                }
                catch
                {
                    SecurityToolDetector.StopMonitoring();
                    ShowWarning(
                        "Conexão segura bloqueada",
                        "Detectamos uma ferramenta de inspeção/debug aberta: " + toolName + ".\n\nFeche essa ferramenta e conecte-se à internet para continuar usando o RemoteCenter.",
                        true);
                }
            }
            finally
            {
                handlingDetection = false;
            }
        }

        /// <summary>
        /// With closeApp the countdown dialog runs for 20 seconds and then the owner form is
        /// closed.
        /// </summary>
        private void ShowWarning(string title, string message, bool closeApp)
        {
            if (closeApp)
            {
                SecurityWarningDialog.ShowCountdown(owner, title, message, 20);
                owner.Close();
                return;
            }

            SecurityWarningDialog.Show(owner, title, message, "Entendi");
        }
    }
}
