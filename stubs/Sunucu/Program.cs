// Stand-in for the vendor's update and backup server; see SunucuUygulamasi.
AldaTec.Sunucu.SunucuUygulamasi.Kur(args).Run();
