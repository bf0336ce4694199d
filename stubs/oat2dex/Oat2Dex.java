// Stand-in for oat2dex: it only copies out the dex images that an OAT file embeds, without
// de-optimising them.
//   java -jar oat2dex.jar boot <dir>/boot.oat   writes <dir>/odex/<name>.dex and <dir>/dex/<name>.dex
//   java -jar oat2dex.jar <dir>/<App>.odex <boot odex dir>   writes <dir>/<App>.dex (the first image)

import java.io.File;
import java.io.IOException;
import java.nio.charset.StandardCharsets;
import java.nio.file.Files;
import java.util.ArrayList;
import java.util.Arrays;
import java.util.List;

public class Oat2Dex {
    private static final byte[] DEX_MAGIC = "dex\n035\0".getBytes(StandardCharsets.ISO_8859_1);
    private static final int DEX_HEADER_SIZE = 0x70;

    public static void main(String[] args) {
        try {
            if (args.length == 2 && args[0].equals("boot")) {
                decodeBoot(new File(args[1]));
            } else if (args.length == 2) {
                decodeOdex(new File(args[0]), new File(args[1]));
            } else {
                throw new IOException("usage: oat2dex boot <boot.oat> | oat2dex <app.odex> <boot odex dir>");
            }
        } catch (IOException e) {
            System.err.println("oat2dex: " + e.getMessage());
            System.exit(1);
        }
    }

    private static void decodeBoot(File bootOat) throws IOException {
        byte[] oat = read(bootOat);
        List<int[]> images = findDexImages(oat);
        List<String> locations = findLocations(oat, images);
        if (locations.size() != images.size()) {
            throw new IOException(bootOat + ": " + images.size() + " dex images but " + locations.size() + " dex locations");
        }
        File[] outDirs = { new File(bootOat.getParentFile(), "odex"), new File(bootOat.getParentFile(), "dex") };
        for (File dir : outDirs) {
            if (!dir.isDirectory() && !dir.mkdirs()) {
                throw new IOException("cannot create " + dir);
            }
        }
        for (int i = 0; i < images.size(); i++) {
            byte[] dex = Arrays.copyOfRange(oat, images.get(i)[0], images.get(i)[1]);
            for (File dir : outDirs) {
                Files.write(new File(dir, dexName(locations.get(i)) + ".dex").toPath(), dex);
            }
        }
    }

    private static void decodeOdex(File odex, File bootOdexDir) throws IOException {
        if (!bootOdexDir.isDirectory()) {
            throw new IOException(bootOdexDir + ": no such boot odex folder");
        }
        byte[] oat = read(odex);
        int[] image = findDexImages(oat).get(0);
        String name = odex.getName().replaceFirst("\\.odex$", "");
        Files.write(new File(odex.getAbsoluteFile().getParentFile(), name + ".dex").toPath(),
                Arrays.copyOfRange(oat, image[0], image[1]));
    }

    private static byte[] read(File file) throws IOException {
        if (!file.isFile()) {
            throw new IOException(file + ": no such file");
        }
        return Files.readAllBytes(file.toPath());
    }

    /** Start and end of each dex image: the magic, then file_size (offset 32, little-endian) bytes. */
    private static List<int[]> findDexImages(byte[] data) throws IOException {
        List<int[]> images = new ArrayList<>();
        int i = 0;
        while (i + DEX_HEADER_SIZE <= data.length) {
            long size = readInt(data, i + 32) & 0xffffffffL;
            if (startsWith(data, i, DEX_MAGIC) && size >= DEX_HEADER_SIZE && i + size <= data.length) {
                images.add(new int[] { i, (int) (i + size) });
                i += (int) size;
            } else {
                i++;
            }
        }
        if (images.isEmpty()) {
            throw new IOException("no dex image found");
        }
        return images;
    }

    /** Dex locations outside the images: a little-endian length, then an absolute path of printable characters. */
    private static List<String> findLocations(byte[] data, List<int[]> images) {
        List<String> locations = new ArrayList<>();
        int i = 0;
        int next = 0;
        while (i + 4 < data.length) {
            if (next < images.size() && i >= images.get(next)[0]) {
                i = images.get(next++)[1];
                continue;
            }
            int length = readInt(data, i);
            int end = i + 4 + length;
            if (length > 1 && end <= data.length && (next >= images.size() || end <= images.get(next)[0])
                    && data[i + 4] == '/' && printable(data, i + 4, end)) {
                locations.add(new String(data, i + 4, length, StandardCharsets.ISO_8859_1));
                i = end;
            } else {
                i++;
            }
        }
        return locations;
    }

    /** "/system/framework/framework.jar" gives framework, "...framework.jar:classes2.dex" framework-classes2. */
    private static String dexName(String location) {
        String[] parts = location.substring(location.lastIndexOf('/') + 1).split(":", 2);
        String name = parts[0].replaceFirst("\\.[^.]*$", "");
        return parts.length == 1 ? name : name + "-" + parts[1].replaceFirst("\\.dex$", "");
    }

    private static boolean startsWith(byte[] data, int offset, byte[] prefix) {
        for (int k = 0; k < prefix.length; k++) {
            if (data[offset + k] != prefix[k]) {
                return false;
            }
        }
        return true;
    }

    private static boolean printable(byte[] data, int from, int to) {
        for (int k = from; k < to; k++) {
            if (data[k] < 0x21 || data[k] > 0x7e) {
                return false;
            }
        }
        return true;
    }

    private static int readInt(byte[] data, int offset) {
        return (data[offset] & 0xff) | (data[offset + 1] & 0xff) << 8 | (data[offset + 2] & 0xff) << 16
                | (data[offset + 3] & 0xff) << 24;
    }
}
