/*
 * Keeps paired enable and disable command lists for each product, CPU architecture and server
 * variant; callers fill them through the properties. Init stores the folder for each product.
 * Resolve then rewrites the flagged arguments of a chosen list so that their last token is quoted
 * and prefixed with that product's folder. Resolve reads the stored folders, so Init has to come
 * first for the paths to be present.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LansaRio
{
    public class MECProcesses
    {
        private List<MECProcess> enableMENonE2K7x86;
        private List<MECProcess> disableMENonE2K7x86;

        private List<MECProcess> enableMENonE2K7x64;
        private List<MECProcess> disableMENonE2K7x64;

        private List<MECProcess> enableMSECNonE2K7x86;
        private List<MECProcess> disableMSECNonE2K7x86;

        private List<MECProcess> enableMSECNonE2K7x64;
        private List<MECProcess> disableMSECNonE2K7x64;

        private List<MECProcess> enableMSECIISx86;

        private List<MECProcess> enableMSECIISx64;
        private List<MECProcess> disableMSECIISx64;

        private List<MECProcess> disableMSECIISx86;

        private List<MECProcess> enableMSECIISx64_2008;
        private List<MECProcess> disableMSECIISx64_2008;

        /// <summary>
        /// Both start empty, so a Resolve before Init still adds the quotes but no folder.
        /// </summary>
        private string productFolderAS = string.Empty;
        private string productFolderESEC = string.Empty;

        /// <summary>
        /// Picks which stored folder Resolve uses: ME takes productFolderAS and MSEC takes
        /// productFolderESEC.
        /// </summary>
        public enum GFIPRODUCT
        {
            ME = 1,
            MSEC = 2,
        }
        /// <summary>
        /// Stores the folders that Resolve uses later; a second call replaces the earlier ones.
        /// </summary>
        public void Init(string productFolder, string productFolderAS, string productFolderESEC)
        {
            this.productFolderAS = productFolderAS;
            this.productFolderESEC = productFolderESEC;
        }

        public List<MECProcess> EnableMENonE2K7x86
        {
            get { return enableMENonE2K7x86; }
            set { enableMENonE2K7x86 = value; }
        }
        public List<MECProcess> DisableMENonE2K7x86
        {
            get { return disableMENonE2K7x86; }
            set { disableMENonE2K7x86 = value; }
        }


        public List<MECProcess> EnableMENonE2K7x64
        {
            get { return enableMENonE2K7x64; }
            set { enableMENonE2K7x64 = value; }
        }
        public List<MECProcess> DisableMENonE2K7x64
        {
            get { return disableMENonE2K7x64; }
            set { disableMENonE2K7x64 = value; }
        }


        public List<MECProcess> EnableMSECNonE2K7x86
        {
            get { return enableMSECNonE2K7x86; }
            set { enableMSECNonE2K7x86 = value; }
        }
        public List<MECProcess> DisableMSECNonE2K7x86
        {
            get { return disableMSECNonE2K7x86; }
            set { disableMSECNonE2K7x86 = value; }
        }


        public List<MECProcess> EnableMSECNonE2K7x64
        {
            get { return enableMSECNonE2K7x64; }
            set { enableMSECNonE2K7x64 = value; }
        }
        public List<MECProcess> DisableMSECNonE2K7x64
        {
            get { return disableMSECNonE2K7x64; }
            set { disableMSECNonE2K7x64 = value; }
        }


        public List<MECProcess> EnableMSECIISx86
        {
            get { return enableMSECIISx86; }
            set { enableMSECIISx86 = value; }
        }
        public List<MECProcess> DisableMSECIISx86
        {
            get { return disableMSECIISx86; }
            set { disableMSECIISx86 = value; }
        }


        public List<MECProcess> EnableMSECIISx64
        {
            get { return enableMSECIISx64; }
            set { enableMSECIISx64 = value; }
        }
        public List<MECProcess> DisableMSECIISx64
        {
            get { return disableMSECIISx64; }
            set { disableMSECIISx64 = value; }
        }

        public List<MECProcess> EnableMSECIISx64_2008
        {
            get { return enableMSECIISx64_2008; }
            set { enableMSECIISx64_2008 = value; }
        }
        public List<MECProcess> DisableMSECIISx64_2008
        {
            get { return disableMSECIISx64_2008; }
            set { disableMSECIISx64_2008 = value; }
        }

        /// <summary>
        /// Changes the MECProcess objects inside the given list in place and returns that same
        /// list, so callers holding either reference see the new arguments. Entries whose
        /// ResolveArg is not 1 are left as they are, and a null list throws. Resolving the same
        /// list twice prefixes the folder a second time, in front of the already quoted token.
        /// </summary>
        public List<MECProcess> Resolve(List<MECProcess> resolveList, GFIPRODUCT product)
        {
            for (int i = 0; i < resolveList.Count; i++)
            {
                if (resolveList[i].ResolveArg == 1)
                {
                    if (product == GFIPRODUCT.ME)
                    {
                        resolveList[i].Argument = ResolvePath(resolveList[i].Argument, productFolderAS);
                    }
                    else if (product == GFIPRODUCT.MSEC)
                    {
                        resolveList[i].Argument = ResolvePath(resolveList[i].Argument, productFolderESEC);                    
                    }
                }
            }
            return resolveList;
        }

        /// <summary>
        /// Keeps every token but the last, each followed by one space, then wraps path plus the
        /// last token in double quotes. For example, argument /s reg.dll with path C:\P\ splits
        /// into /s and reg.dll and yields /s "C:\P\reg.dll". Path and token are joined with no
        /// separator, so any separator has to be at the end of path. An empty argument gives just
        /// the quoted path, and a null argument throws.
        /// </summary>
        private string ResolvePath(string argument, string path)
        {
            StringBuilder resolved = new StringBuilder();
            string[] tokens = argument.Split(' ');

            for (int j = 0; j < tokens.Length - 1; j++)
            {
                resolved.Append(tokens[j]);
                resolved.Append(" ");
            }
            resolved.Append("\"" + path);
            resolved.Append(tokens[tokens.Length - 1] + "\"");

            return resolved.ToString();
        }
    }
}
