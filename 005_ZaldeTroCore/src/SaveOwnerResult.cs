namespace ZaldeTro.Core;
